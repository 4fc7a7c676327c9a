/*
 * Scenes the game can be in. ScrollItemController checks GameHelper.Singleton.LoadedScene against
 * Search, Edit and Tutorials to choose its behavior.
 */
namespace Assets.Scripts
{
    public enum SceneTypeEnum
    {
        Intro,
        Login,
        Register,
        Create,
        Test,
        Play,
        PlayTutorial,
        Search,
        Edit,
        Store,
        Tutorials,
        Stats,
        Credits,
        UnitTests,
        TestUnitTest,
        MyProfile,
        Loading,
        Undefined
    }
}
