// The console player's scene (see Scene.cs): the Account part.
using UnityEngine;

namespace Player
{
    public partial class Scene
    {
        void BuildAccount()
        {
        }
    }
}
