// The console player's scene (see Scene.cs): the Lists part.
using UnityEngine;

namespace Player
{
    public partial class Scene
    {
        void BuildLists()
        {
        }
    }
}
