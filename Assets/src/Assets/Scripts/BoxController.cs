/*
 * Drives one sprite that is either an empty grid cell, a box on the board, or a toolbox box. A tap
 * on a grid cell reports its row and column. A board box can be dragged with the Move tool or
 * removed with the Delete tool. A tap on a toolbox box selects its block type. Gliding is
 * time-based: Move or MoveCumulatively set start and end markers, and each Update lerps between
 * them, clearing GameHelper's Scrolling and InTransfer on arrival. Destroy, Explode and Clone set
 * a flag and a clip name; the next Update runs a coroutine that waits out that clip and destroys
 * the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Entities;
namespace Assets.Scripts
{
    public class BoxController : MonoBehaviour
    {
        /// <summary>
        /// These events are raised with no null check, so each handler must be subscribed before
        /// the action that raises it, or a NullReferenceException follows.
        /// </summary>
        public delegate void OnCloneEndHandler();
        public delegate void OnDeleteEventHandler(BoxTypeEnum type, int row, int column);
        public delegate void OnDragEndEventHandler(GameObject box, Vector3 currentPosition);
        public delegate void OnMouseDownEventHandler(int row, int column);
        public delegate void OnSelectEventHandler(BoxTypeEnum type);
        public delegate void OnTeleportationEndHandler();

        public BoxTypeEnum Type;

        /// <summary>
        /// Selects the board behaviour (drag and delete) over the toolbox behaviour (select) in
        /// OnMouseDown; Drag only runs when this is true.
        /// </summary>
        public bool isGameBox;

        public int Column;
        public int Row;

        /// <summary>
        /// World position TeleporationTransition jumps the box to.
        /// </summary>
        public Vector3 OnCompleteDestination;

        /// <summary>
        /// A locked box is dimmed by Enable(false), keeps its scale through TurnOn and TurnOff, and
        /// never raises OnSelect.
        /// </summary>
        public bool isLocked;
        public bool isCracked;
        public bool isBroken;
        public bool isOnTopOfFallingIncubator;

        public Arrow MoveArrow;

        /// <summary>
        /// Glide speed in world units per second: a 3.5-unit displacement takes 0.5 s.
        /// </summary>
        private const float speed = 7f;
        private Vector2 _startMarker;
        private Vector2 _endMarker;
        /// <summary>
        /// Set both when a glide starts and when a drag begins.
        /// </summary>
        private float _startTime;
        /// <summary>
        /// Zero means no glide is running; Move() in Update checks this before lerping.
        /// </summary>
        private float _journeyLength;
        private bool _turnedOn;
        /// <summary>
        /// Depth from the camera to the box, used as the z for ScreenToWorldPoint so touches map
        /// onto the box's plane. It is computed once in Awake.
        /// </summary>
        private float _cameraZ;
        /// <summary>
        /// Position at drag start, passed to OnDragEnd.
        /// </summary>
        private Vector3 _originalPosition;
        private Vector3 _previousTouchPosition;
        private bool _dragging;
        private bool _selected;
        /// <summary>
        /// Set by Destroy, Explode or Clone and consumed once by Update.
        /// </summary>
        private bool _destroy;
        /// <summary>
        /// Clip whose length DestroyCoroutine waits for.
        /// </summary>
        private string _animationName;

        public event OnSelectEventHandler OnSelect;
        public event OnDragEndEventHandler OnDragEnd;
        public event OnDeleteEventHandler OnDelete;
        public event OnMouseDownEventHandler OnMouseDownEnd;
        public event OnTeleportationEndHandler OnTeleportationEnd;
        public event OnCloneEndHandler OnCloneEnd;

        /// <summary>
        /// A CellWidth-sized square centred on the box's world position: at (2,3) with CellWidth 1
        /// this is Rect(1.5, 2.5, 1, 1).
        /// </summary>
        public Rect Rect
        {
            get
            {
                return new Rect((gameObject.transform.position.x - (GameHelper.Singleton.CellWidth / 2)),
                               (gameObject.transform.position.y - (GameHelper.Singleton.CellWidth / 2)),
                               GameHelper.Singleton.CellWidth,
                               GameHelper.Singleton.CellWidth);
            }
        }

        public bool MarkedToPop { get; set; }

        /// <summary>
        /// Creating any box resets the selected tool to None. Locked boxes start dimmed with the
        /// lock overlay shown.
        /// </summary>
        void Awake()
        {
            GameHelper.Singleton.SelectedButton = ButtonTypeEnum.None;
            SetColors();
            _cameraZ = transform.position.z - Camera.main.transform.position.z;
            ResetMarkers();
            if (isLocked)
            {
                Enable(false);
            }
        }

        void Start()
        {

        }

        /// <summary>
        /// Everything is frozen while the main panel is expanded, including any pending
        /// destruction. Dragging also pauses while a message box is up.
        /// </summary>
        void Update()
        {
            if (GameHelper.Singleton.MainPanelExpanded)
                return;
            Move();
            if(!GameHelper.Singleton.MsgBox)
            Drag();
            // The flag is cleared as the coroutine starts, so it runs once.
            if (_destroy)
            {
                _destroy = false;
                StartCoroutine(DestroyCoroutine());
            }
        }
        private void SetColors()
        {
            if (Type == BoxTypeEnum.Grid)
            {
                SpriteRenderer plateSprite = gameObject.GetComponent<SpriteRenderer>();
                if (plateSprite != null)
                {
                    plateSprite.color = ColorHelper.Singleton.Color4;
                }
            }
        }

        /// <summary>
        /// Collapses both markers onto the current position, so a later MoveCumulatively adds its
        /// displacement from here.
        /// </summary>
        public void ResetMarkers()
        {
            _startMarker = _endMarker = transform.position;
        }

        /// <summary>
        /// Example: a 3.5-unit journey after 0.25 s gives distCovered 1.75 and fracJourney 0.5,
        /// which is halfway. Once the fraction reaches 1, the position snaps exactly to _endMarker,
        /// so the distance test reads 0 and the glide ends. Assigning a Vector2 to position sets z
        /// to 0.
        /// </summary>
        private void Move()
        {
            if (Type == BoxTypeEnum.Grid)
                return;
            if (_journeyLength != 0)
            {
                float distCovered = (Time.time - _startTime) * speed;
                float fracJourney = distCovered / _journeyLength;
                if (fracJourney >= 1)
                {
                    transform.position = _endMarker;
                }
                else
                {
                    transform.position = Vector2.Lerp(_startMarker, _endMarker, fracJourney);
                }
                if (Vector2.Distance(transform.position, _endMarker) == 0)
                {
                    _journeyLength = 0;
                    ResetMarkers();
                    GameHelper.Singleton.Scrolling = false;
                    GameHelper.Singleton.InTransfer = false;
                }
            }
        }

        /// <summary>
        /// Only a single-finger touch on a board box with the Move tool works. A touch that Began
        /// starts a drag only if OnMouseDown marked the box selected. Each Moved phase adds the
        /// world-space finger delta and puts the box at z -1. Ended or Canceled raises OnDragEnd
        /// with the start position and clears the selection.
        /// </summary>
        private void Drag()
        {
            if (Type == BoxTypeEnum.Grid)
                return;
            if (Input.touchCount != 1)
                return;
            if (!isGameBox || GameHelper.Singleton.SelectedButton != ButtonTypeEnum.Move)
                return;

            if (_selected && Input.touches[0].phase == TouchPhase.Began)
            {
                Vector3 touchPosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _cameraZ);
                _previousTouchPosition = Camera.main.ScreenToWorldPoint(touchPosition);
                _originalPosition = transform.position;

                _dragging = true;
                _startTime = Time.time;
            }
            else if (_dragging && Input.touches[0].phase == TouchPhase.Moved)
            {
                Vector3 touchPosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _cameraZ);
                touchPosition = Camera.main.ScreenToWorldPoint(touchPosition);
                Vector3 touchDelta = touchPosition - _previousTouchPosition;
                _previousTouchPosition = touchPosition;
                transform.position = new Vector3(transform.position.x + touchDelta.x, transform.position.y + touchDelta.y, -1);
            }
            else if (_dragging)
            {
                if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
                {
                    _dragging = false;

                    OnDragEnd(gameObject, _originalPosition);
                      _selected = false;
                }
            }
        }

        /// <summary>
        /// Ignored while a message box or the main panel is open.
        /// </summary>
        void OnMouseDown()
        {
            if ( GameHelper.Singleton.MsgBox || GameHelper.Singleton.MainPanelExpanded)
            {
                return;
            }
            if (Type == BoxTypeEnum.Grid)
            {
                if (GameHelper.Singleton.SelectedButton == ButtonTypeEnum.None)
                {
                    // A tap on an empty cell with no tool button selected reports the cell to the handler.
                    // The handler must be subscribed.
                    OnMouseDownEnd(Row, Column);
                }
            }
            else if (isGameBox)
            {
                if (GameHelper.Singleton.SelectedButton == ButtonTypeEnum.Move)
                {
                    _selected = true;
                }

                if (GameHelper.Singleton.SelectedButton == ButtonTypeEnum.Delete)
                {
                    OnDelete(Type, Row, Column);
                }
            }
            else
            {
                // A toolbox tap is ignored while scrolling or in Test mode. Otherwise the box
                // grows to full scale and the tool selection is cleared. Its type is reported only
                // when the box is unlocked.
                if (!GameHelper.Singleton.Scrolling && GameHelper.Singleton.SelectedButton!=ButtonTypeEnum.Test)
                {
                    TurnOn();
                    GameHelper.Singleton.SelectedButton = ButtonTypeEnum.None;
                    if (!isLocked)
                        OnSelect(Type);
                }
            }
        }

        /// <summary>
        /// Releasing clears the selection, so a new drag needs a new press on this box.
        /// </summary>
        void OnMouseUp()
        {
            _selected = false;
        }

        public void SetCoordinates(int row, int column)
        {
            Column = column;
            Row = row;
        }

        public void TurnOn()
        {
            // The scale is only set up when the block is not already on. The _turnedOn flag is set true
            // here.
            if (!_turnedOn && !isLocked)
            {
                transform.localScale = new Vector3(GameHelper.Singleton.BoxScale, GameHelper.Singleton.BoxScale, 0f);
                _turnedOn = true;
            }
        }

        /// <summary>
        /// Shrinks to BoxScale × ToolBoxScaling: with BoxScale 1 and ToolBoxScaling 0.8, the scale
        /// is 0.8. A locked box keeps its scale and its _turnedOn state.
        /// </summary>
        public void TurnOff()
        {
            if (!isLocked)
            {
                transform.localScale = new Vector3(GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, 0f);
                _turnedOn = false;
            }
        }

        /// <summary>
        /// Sets the sprite to white at full alpha, or at 0.4 alpha when disabled, replacing any
        /// tint from SetColors. Police and Teleportation boxes also tint their Levitation or warp
        /// child, which must exist. The Lock child is shown only when disabled.
        /// </summary>
        public void Enable(bool enable)
        {
            Color c = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            if (!enable)
                c = new Color(1.0f, 1.0f, 1.0f, 0.4f);
            GetComponent<SpriteRenderer>().color = c;
            if (Type == BoxTypeEnum.Police)
            {
                Transform t = transform.Find("Levitation");
                t.GetComponent<SpriteRenderer>().color = c;
            }
            if (Type == BoxTypeEnum.Teleportation)
            {
                Transform t = transform.Find("warp");
                t.GetComponent<SpriteRenderer>().color = c;
            }
            isLocked = !enable;
            Transform lockTransform = transform.Find("Lock");
            if (lockTransform != null)
            {
                lockTransform.gameObject.SetActive(!enable);
            }
        }

        /// <summary>
        /// The markers are left as they were, so a MoveCumulatively afterwards still adds to the
        /// old _endMarker.
        /// </summary>
        public void MoveHorizontally(float x)
        {
            transform.position = new Vector3(transform.position.x + x, transform.position.y, transform.position.z);
        }

        /// <summary>
        /// Restarts the glide from the current position to position + displacement, dropping any
        /// target not yet reached.
        /// </summary>
        public void Move(Vector2 displacement)
        {
            _startTime = Time.time;
            _startMarker = transform.position;
            _endMarker = _startMarker + displacement;
            _journeyLength = Vector2.Distance(_startMarker, _endMarker);
        }

        /// <summary>
        /// The displacement adds onto the current target, so moves queued before the glide ends
        /// stack up. The glide goes on from where the box is now.
        /// </summary>
        public void MoveCumulatively(Vector2 displacement)
        {
            // InTransfer stays true until the glide in Update reaches its end.
            GameHelper.Singleton.InTransfer = true;
            _startTime = Time.time;
            _startMarker = transform.position;
            _endMarker += displacement;
           _journeyLength = Vector2.Distance(_startMarker, _endMarker);
        }

        /// <summary>
        /// The box is not removed here: the next Update starts DestroyCoroutine, which clears
        /// Popping when it finishes.
        /// </summary>
        public void Destroy()
        {
            GameHelper.Singleton.Popping = true;
            _destroy = true;
           _animationName = "BoxBurstAnimation";
        }

        public void Explode()
        {
            GameHelper.Singleton.Popping = true;
            _destroy = true;
            _animationName = "BombExplosionAnimation";
        }

        /// <summary>
        /// Cloning is not cleared here or in DestroyCoroutine. While it stays true, every box
        /// destroyed raises its own OnCloneEnd.
        /// </summary>
        public void Clone()
        {
            AudioHelper.Singleton.PlayClonePrintAudio();

            GameHelper.Singleton.Cloning = true;
            _destroy = true;
            _animationName = "CloneAnim";
        }

        /// <summary>
        /// All children are hidden first. With an Animator, Burst is set and the coroutine waits
        /// for the clip named _animationName; if no clip matches, the length stays 0. Without an
        /// Animator there is no wait. Popping is then cleared, OnCloneEnd is raised if Cloning is
        /// set, and the object is destroyed.
        /// </summary>
        IEnumerator DestroyCoroutine()
        {
            for (int j = 0; j < transform.childCount; j++)
            {
                transform.GetChild(j).gameObject.SetActive(false);
            }

            var anim = GetComponent<Animator>();
            if (anim != null)
            {
                anim.SetBool("Burst", true);
                float length = 0;
                RuntimeAnimatorController ac = anim.runtimeAnimatorController;
                for (int i = 0; i < ac.animationClips.Length; i++)
                {
                    if (ac.animationClips[i].name == _animationName)
                    {
                        length = ac.animationClips[i].length;
                        break;
                    }
                }
                yield return new WaitForSeconds(length);
            }
            GameHelper.Singleton.Popping = false;
            if(GameHelper.Singleton.Cloning)
            OnCloneEnd();

            Destroy(gameObject);
        }

        /// <summary>
        /// The box jumps to OnCompleteDestination, and the markers are reset so no glide pulls it
        /// back. It then spins from -270° and scales to BoxScale over 1 s. iTween calls
        /// TeleporationCompleted by its name string, which must match the method.
        /// </summary>
        private void TeleporationTransition()
        {
            transform.position = OnCompleteDestination;
            ResetMarkers();
            iTween.RotateFrom(this.gameObject, Vector3.forward * -270, 1.0f);
            iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(GameHelper.Singleton.BoxScale, GameHelper.Singleton.BoxScale, 0), "time", 1.0f, "oncomplete", "TeleporationCompleted"));
        }

        private void TeleporationCompleted()
        {
            OnTeleportationEnd();
        }
    }
}
