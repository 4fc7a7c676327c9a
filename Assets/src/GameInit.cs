/*
 * Keeps one instance alive across scenes, signs the user in to Google Play Games, and computes the
 * screen layout other scenes read from GameHelper: the visible world corners, cell size and
 * spacing, box scale, toolbar spacing and the starting tool page.
 */
using Assets.Scripts;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameInit : MonoBehaviour
{
    static GameInit instance = null;

    void Awake()
    {
        // The first instance survives scene loads; a later one destroys only this component, not
        // its GameObject.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(this);
        }
        //Social authentication
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate(ProcessAuthentication);
        }

        float cellWidth;
        float cellSpacing;

        float minRatio = 0.65f;
        float screenRatio = GameHelper.Singleton.ScreenAspect;

        // orthographicSize is half the view height, so this is the full height, taken before the
        // adjustment below.
        float orthoSize = Camera.main.orthographicSize * 2f;

        if (GameHelper.Singleton.NeedsScreenAdjustment)
        {
            Camera.main.orthographicSize = 6.0f;
        }

        GameObject blueBox = Resources.Load("Prefabs/Blue", typeof(GameObject)) as GameObject;
        float boxWidth = blueBox.GetComponent<SpriteRenderer>().bounds.size.x;

        // Visible area centred on the camera, with width equal to height times aspect; its corners
        // anchor all layout.
        Bounds bounds =
            new Bounds(
                Camera.main.transform.position,
                new Vector3(orthoSize * screenRatio, orthoSize, 0));

        GameHelper.Singleton.LeftLowerCorner = bounds.min;
        GameHelper.Singleton.RightUpperCorner = bounds.max;

        // On wider screens the cell size is set by height: rows plus 4 extra cells for header and
        // toolbar. On narrow screens it is set by width, each of the Columns + 1 gaps a tenth of
        // the width over the columns.
        if (screenRatio >= minRatio)
        {
            // For example, ScreenHeight 10 with 8 rows gives cells of 10 / 12 ≈ 0.83.
            cellWidth = (GameHelper.Singleton.ScreenHeight / (GameHelper.Singleton.Rows + 4));
            cellSpacing = (GameHelper.Singleton.ScreenWidth - cellWidth * GameHelper.Singleton.Columns) / (GameHelper.Singleton.Columns + 1);
        }
        else
        {
            // For example, width 6 with 6 columns gives spacing 0.1 and cells of (6 - 0.7) / 6 ≈
            // 0.88.
            cellSpacing = (0.1f * GameHelper.Singleton.ScreenWidth / (GameHelper.Singleton.Columns));
            cellWidth = (GameHelper.Singleton.ScreenWidth - cellSpacing * (GameHelper.Singleton.Columns + 1)) / (GameHelper.Singleton.Columns);
        }

        // Scales the blue sprite's width to exactly one cell; grid and tool boxes use this scale.
        GameHelper.Singleton.BoxScale = cellWidth / boxWidth;
        GameHelper.Singleton.CellWidth = cellWidth;
        GameHelper.Singleton.CellSpacing = cellSpacing;

        // Equal gaps around Columns scaled tool boxes across the screen width.
        GameHelper.Singleton.ToolsSpacing = (GameHelper.Singleton.ScreenWidth - GameHelper.Singleton.CellWidth * GameHelper.Singleton.ToolBoxScaling * GameHelper.Singleton.Columns) / (GameHelper.Singleton.Columns + 1);
        GameHelper.Singleton.CurrentToolPage = 0;
        // Pages are indexed from 0 to TotalToolPages, so this means two pages.
        GameHelper.Singleton.TotalToolPages = 1;
    }

    void ProcessAuthentication(bool success)
    {
        if (success)
        {
            Debug.Log("**********************Social Authenticated**********************");
        }
        else
        {
            Debug.Log("**********************Social authentication failed**********************");
        }
    }
}
