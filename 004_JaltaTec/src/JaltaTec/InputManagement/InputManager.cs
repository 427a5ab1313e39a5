using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JaltaTec.InputManagement
{
    /// <summary>
    /// Reads the pointer (the mouse on this build) once a frame: what it is over, presses, taps,
    /// holds and swipes. Taps and holds go out as state input events through the StateManager.
    /// </summary>
    public class InputManager : MonoSingleton<InputManager>
    {
        private const string SpecialUILayerName = "SpecialUIDragAndTap";
        private const float DefaultDistance = 3f;
        private const float TapMaxDuration = 0.5f;
        private const float TapMaxMovement = 10f;
        private const float SwipeMaxDuration = 0.6f;
        private const float SwipeMinScreenFraction = 0.1f;

        /// <summary>
        /// Set while the radial menu is open: presses are dropped and no event is raised.
        /// </summary>
        public static bool forceDisable;

        public static event Action<MoveDirection> E_Swiped;

        /// <summary>
        /// The nearest object under the pointer, UI or physics, or null.
        /// </summary>
        public GameObject SelectedObject { get; private set; }

        /// <summary>
        /// Distance to the object under the pointer, or a fixed gaze distance over nothing.
        /// </summary>
        public float Distance { get; private set; } = DefaultDistance;

        public bool IsOverUI { get; private set; }
        public bool IsOverSpecialUI { get; private set; }
        public bool IsOverNonInteractiveUI { get; private set; }
        public bool IsOverSomething => SelectedObject != null;

        /// <summary>
        /// Lets a swipe start over a transparent spot; other physics objects under the pointer
        /// block swipes.
        /// </summary>
        public bool SwipeOnTransparentSpotEnabled { get; set; }

        /// <summary>
        /// True on the frame a press begins: a click not over ordinary UI, or a manual start.
        /// </summary>
        public bool inputBegan { get; private set; }
        protected bool inputEnd { get; private set; }
        protected bool rightHandPress { get; private set; }
        protected bool leftHandPress { get; private set; }

        /// <summary>
        /// Injected input, read on the next Update together with the real input.
        /// </summary>
        protected bool inputBeganMock;
        protected bool inputEndMock;
        protected bool rightHandPressMock;
        protected bool leftHandPressMock;

        private readonly List<RaycastResult> _raycastResults = new List<RaycastResult>();
        private int _specialUILayer;
        private bool _isOverPhysicsObject;
        private int _hitLayer;
        private bool _manualInputStart;

        private bool _isPressed;
        private bool _pressIsSpecial;
        private int _pressLayer;
        private float _pressStartTime;
        private Vector2 _pressStartPosition;

        private bool _isDragging;
        private bool _dragCanSwipe;
        private float _dragStartTime;
        private Vector2 _dragStartPosition;

        protected override void InitializeInstance()
        {
            _specialUILayer = LayerMask.NameToLayer(SpecialUILayerName);
        }

        /// <summary>
        /// Starts a press on the next frame even over UI, for UI that passes a held touch on to
        /// the scene.
        /// </summary>
        public void ManualInputStart()
        {
            _manualInputStart = true;
        }

        private void Update()
        {
            Vector2 pointerPosition = Input.mousePosition;
            UpdatePointerTarget(pointerPosition);

            rightHandPress = Input.GetMouseButton(0) || rightHandPressMock;
            leftHandPress = Input.GetMouseButton(1) || leftHandPressMock;

            bool began = !_isPressed && ((Input.GetMouseButtonDown(0) && !IsOverUI) || _manualInputStart || inputBeganMock);
            bool ended = _isPressed && (Input.GetMouseButtonUp(0) || inputEndMock);
            _manualInputStart = false;

            if (forceDisable)
            {
                inputBegan = inputEnd = false;
                _isPressed = _isDragging = false;
                return;
            }

            inputBegan = began;
            inputEnd = ended;

            if (began)
            {
                _isPressed = true;
                _pressIsSpecial = IsOverSpecialUI;
                _pressLayer = _hitLayer;
                _pressStartTime = Time.time;
                _pressStartPosition = pointerPosition;
            }
            else if (ended)
            {
                _isPressed = false;
                if (Time.time - _pressStartTime <= TapMaxDuration && (pointerPosition - _pressStartPosition).magnitude <= TapMaxMovement)
                    RaiseTap();
            }
            else if (_isPressed)
            {
                StateManager.Instance.RaiseInputEvent(InputType.Activate, CreateEventArgs(Time.time - _pressStartTime));
            }

            TrackSwipe(pointerPosition);
        }

        private void UpdatePointerTarget(Vector2 pointerPosition)
        {
            SelectedObject = null;
            Distance = DefaultDistance;
            IsOverUI = IsOverSpecialUI = IsOverNonInteractiveUI = _isOverPhysicsObject = false;

            var eventSystem = EventSystem.current;
            if (eventSystem == null)
                return;

            _raycastResults.Clear();
            eventSystem.RaycastAll(new PointerEventData(eventSystem) { position = pointerPosition }, _raycastResults);
            if (_raycastResults.Count == 0)
                return;

            var hit = _raycastResults[0];
            SelectedObject = hit.gameObject;
            Distance = hit.distance;
            _hitLayer = SelectedObject.layer;

            if (hit.module is GraphicRaycaster)
            {
                IsOverSpecialUI = _hitLayer == _specialUILayer;
                IsOverUI = !IsOverSpecialUI;
                IsOverNonInteractiveUI = SelectedObject.GetComponentInParent<IPointerClickHandler>() == null;
            }
            else
            {
                _isOverPhysicsObject = true;
            }
        }

        /// <summary>
        /// A tap is a press released within half a second that moved at most a few pixels. Select
        /// and Toggle are both the tap, so one event reaches the subscribers of either.
        /// </summary>
        private void RaiseTap()
        {
            StateManager.Instance.RaiseInputEvent(InputType.Select, CreateEventArgs(Time.time - _pressStartTime));
        }

        private InputEventArgs CreateEventArgs(float holdTime)
        {
            return new InputEventArgs(_pressIsSpecial, _pressIsSpecial ? _pressLayer : 0, holdTime);
        }

        /// <summary>
        /// A swipe is a drag of the primary button over at least a tenth of the screen height
        /// within SwipeMaxDuration; its direction is the drag's larger axis.
        /// </summary>
        private void TrackSwipe(Vector2 pointerPosition)
        {
            if (Input.GetMouseButtonDown(0))
            {
                _isDragging = true;
                _dragCanSwipe = !_isOverPhysicsObject || SwipeOnTransparentSpotEnabled;
                _dragStartTime = Time.time;
                _dragStartPosition = pointerPosition;
                return;
            }

            if (!_isDragging || !Input.GetMouseButtonUp(0))
                return;

            _isDragging = false;
            var delta = pointerPosition - _dragStartPosition;
            if (!_dragCanSwipe || Time.time - _dragStartTime > SwipeMaxDuration ||
                delta.magnitude < Screen.height * SwipeMinScreenFraction)
                return;

            MoveDirection direction;
            if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
                direction = delta.x < 0 ? MoveDirection.Left : MoveDirection.Right;
            else
                direction = delta.y < 0 ? MoveDirection.Down : MoveDirection.Up;

            E_Swiped?.Invoke(direction);
        }
    }
}
