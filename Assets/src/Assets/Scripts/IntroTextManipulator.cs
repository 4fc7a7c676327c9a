/*
 * Sets the intro status text for counter values 1 to 3 and leaves it unchanged for any other
 * value. LoopAnimation replays IntroTextAnimation on layer 0 from three quarters of its length.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class IntroTextManipulator : MonoBehaviour
    {
        public  GameObject      text;
        
        Animator anim;

        void TextManipulator(int counter)
        {
            switch(counter)
            {
            case 1:
                text.GetComponent<Text>().text = "calculating path";
                break;
            case 2:
                text.GetComponent<Text>().text = "warp drive initiated";
                break;
            case 3:
                text.GetComponent<Text>().text = "stand by";
                break;

            }
        }

        void LoopAnimation()
        {
            anim = GetComponent<Animator>();
            anim.Play("IntroTextAnimation", 0, .75f);
        }
    }
}
