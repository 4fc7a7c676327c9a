/*
 * Identifiers passed as the first argument to MessageBoxController.Show to choose which message a
 * dialog displays, covering puzzle editing, saving, purchases, login, registration, promocodes and
 * tutorials.
 */
using System.Xml.Serialization;

namespace Assets.Scripts
{
    /// <summary>
    /// Members carry no explicit values, so each number comes from its position. Inserting a member
    /// in the middle renumbers every member after it.
    /// </summary>
    public enum MessageBoxIds
    {
        /// <summary>
        /// None is 0, the default for an unset field of this type.
        /// </summary>
        None,
        LeavePuzzleConfirm,
        LeavePuzzleWithoutSaving,
        ThreeBoxesMinError,
        TwoTeleportationBoxesError,
        PuzzleNameRequired,
        RatePuzzle,
        TestComplete,
        PuzzleSolved,
        PuzzleAlreadySolved,
        BoxCannotFlyAway,
        GlassBoxBroke,
        ReachedMaxMoves,
        PuzzleNameCannotBeEmpty,
        PuzzleAlreadyExists,
        SaveResponse,
        SaveError,
        DeletePuzzleConfirm,
        DeletePuzzleCallback,
        InternetConnectionRequired,
        PurcahseResponse,
        FacebookLoginFailed,
        FacebookLoginCanceled,
        ApiLoginResponse,
        ServerIsNotResponding,
        EmailCannotBeEmpty,
        PasswordCannotBeEmpty,
        PasswordCharacterRequirements,
        LoginCallback,
        SkipFailed,
        UserDoesNotExist,
        EmailInvalid,
        ProfileUpdateFail,
        ProfileUpdated,
        LogoutConfirmation,
        AlreadyLoggedout,
        LogoutSuccess,
        LogoutFail,
        RatingFail,
        UserNameCannotBeEmpty,
        UserNameMax,
        PasswordsMustMatch,
        Registered,
        RegisteredAsGuest,
        EnterPromocode,
        PromocodeAlreadyApplied,
        RegistrationResponse,
        ForgotPasswordResponse,
        PromocodeResponse,
        ContinueConfirmation,
        CreateOrBuyItemMessageForGuest,
        GameMustBeSolvedWithAtLeast1Move,
        Max2ofMagnets,
        Max2ofClones,
        Max2OfBombs,
        AnErrorOccurredPleaseTryAgain,
        PuzzleNameCannotContainSpecialCharacters,
        PuzzleNameCharacterLimit,
        RequiresUpdate,
        /// <summary>
        /// ScrollItemController shows ViewTutorial before the first Search play. It shows
        /// ViewTutorialFor with a box type name as an extra argument.
        /// </summary>
        ViewTutorial,
        ViewTutorialFor,
        ViewAllTutorial,
        PuzzleWasAlreadyRated,
        NoMoreSlotsAvailable,
    }
}
