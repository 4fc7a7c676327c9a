/*
 * Captures the puzzle-grid area of the main camera's view and writes it as an image under the
 * persistent data path, replacing any earlier file. TakeScreenshot renders the camera into a
 * temporary render texture and copies out the grid rectangle using GameHelper's world-space
 * layout. SaveScreenshot encodes and writes the result.
 */
using UnityEngine;
using System.IO;

namespace Assets.Scripts
{
  public class ScreenshotHelper  {

    public ScreenshotHelper()
    {

    }

    public static void SaveScreenshot()
    {
        string pngShotPath = Path.Combine(Application.persistentDataPath,"Screenshot.png");
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = TakeScreenshot(width,height);
        byte[] bytes;
        if (pngShotPath.ToLower().EndsWith(".jpg"))
        {
            bytes = tex.EncodeToJPG();
        }
        else
        {
            bytes = tex.EncodeToPNG();
        }
        // The encoded bytes already hold the image, so the texture can be freed.
        Object.Destroy(tex);

        FileStream file = new FileStream(pngShotPath,FileMode.Create);
        BinaryWriter binary = new BinaryWriter(file);
        binary.Write(bytes);
        binary.Close();
        file.Close();
    }

    private static Texture2D TakeScreenshot(int width, int height)
    {
        float gridStartWidth = GameHelper.Singleton.LeftLowerCorner.x +
                               GameHelper.Singleton.GridStartX;
        float gridStartHeight = GameHelper.Singleton.LeftLowerCorner.y +
                               2 * GameHelper.Singleton.CellWidth;
        // World units map to pixels in proportion. With ScreenWidth 10, GridStartX 1 and width
        // 1000, x is 100 and size is 1000*8/10 = 800. The crop starts two cell widths above the
        // bottom edge.
        int x = (int) (width*(gridStartWidth - GameHelper.Singleton.LeftLowerCorner.x) /
                GameHelper.Singleton.ScreenWidth);
        int y = (int) (height*(gridStartHeight - GameHelper.Singleton.LeftLowerCorner.y) /
                GameHelper.Singleton.ScreenHeight);
        int size = (int) (width*(GameHelper.Singleton.ScreenWidth - 2*GameHelper.Singleton.GridStartX) /
                GameHelper.Singleton.ScreenWidth);
        // The height keeps the 8:7 rows-to-columns ratio: 800*8/7 truncates to 914.
        var tex = new Texture2D(size, size*GameHelper.Singleton.Rows/ GameHelper.Singleton.Columns, TextureFormat.RGB24, false);
        var renderTexture = new RenderTexture(width, height, 24);
        Camera.main.targetTexture = renderTexture;
        Camera.main.Render();
        RenderTexture.active = renderTexture;
        tex.ReadPixels(new Rect(x, y, tex.width, tex.height), 0, 0);
        tex.Apply(false);
        // Resetting both render targets before destroying the texture sends the camera back to
        // drawing on screen.
        Camera.main.targetTexture = null;
        RenderTexture.active = null;
        Object.Destroy(renderTexture);
        return tex;
    }

  }
}
