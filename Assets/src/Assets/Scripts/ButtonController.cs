/*
 * Drives a tool button tinted with Color5. A tap raises OnSelect with the button's type, but is
 * ignored while a message box, the main panel or a running game is active. Except for Stop and
 * Test, a tap enlarges the button to BoxScale; ChangeBG, Save and Cloud then tween back to toolbox
 * size over 0.6 s. TurnOff sets that reduced size at once.
 */
using System;
using UnityEngine;

namespace Assets.Scripts
{
    public class ButtonController : MonoBehaviour
    {
        public delegate void OnSelectEventHandler(ButtonTypeEnum type);

        public ButtonTypeEnum Type;

        public event OnSelectEventHandler OnSelect;

        void Start()
        {
            SetColors();
        }

        void Update()
        {

        }

        void OnMouseDown()
        {
            if (GameHelper.Singleton.MsgBox || GameHelper.Singleton.MainPanelExpanded || GameHelper.Singleton.GameInAction)
            {
                return;
            }
            if (!(Type == ButtonTypeEnum.Stop || Type == ButtonTypeEnum.Test))
            {
                transform.localScale = new Vector3(GameHelper.Singleton.BoxScale, GameHelper.Singleton.BoxScale, 0f);
            }
            if (Type == ButtonTypeEnum.ChangeBG || Type == ButtonTypeEnum.Save || Type == ButtonTypeEnum.Cloud)
            {

                // The tween starts from the full scale just set above, so these buttons pulse and
                // settle back.
                iTween.ScaleTo(gameObject, new Vector3(GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, 0f), 0.6f);

            }
            // OnSelect must have a subscriber, or the tap throws.
            OnSelect(Type);
        }

        public void TurnOff()
        {
            transform.localScale = new Vector3(GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, 0f);
        }

        private void SetColors()
        {
            GetComponent<SpriteRenderer>().color = ColorHelper.Singleton.Color5;
        }
    }
}
