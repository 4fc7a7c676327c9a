// The console player's scene (see Scene.cs): the Games part.
using UnityEngine;

namespace Player
{
    public partial class Scene
    {
        void BuildGames()
        {
        }
    }
}
