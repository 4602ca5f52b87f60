/*
 * A toggle switch that slides a handle between the left and right anchors and fills an image to
 * match. Clicks and submit events call Toggle when the required Selectable is interactable; Toggle
 * raises onValueChanged and animates. Setting isOn instead snaps straight to the new state and
 * raises no event. Any running tween is cancelled on disable, and the visuals snap to the current
 * state on enable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MIMELIO.UI
{
    [AddComponentMenu("Slide Toggle")]
    [RequireComponent(typeof(Selectable))]
    public class SlideToggle : UIBehaviour, IPointerClickHandler, ISubmitHandler
    {
        public bool isOn { get { return m_isOn; } set { SetOn(value); } }
        public Toggle.ToggleEvent onValueChanged { get { return m_onValueChanged; } set { m_onValueChanged = value; } }

        [SerializeField] private bool m_isOn = false;
        [SerializeField] private RectTransform _handle = null;
        [SerializeField] private Image _fill = null;

        private Selectable _selectable;

        [SerializeField] private float _transitionTime = 0.1f;
        [SerializeField] private Toggle.ToggleEvent m_onValueChanged = new Toggle.ToggleEvent();

        protected override void Awake()
        {
            base.Awake();
            _selectable = GetComponent<Selectable>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ImmediateUpdate();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            LeanTween.cancel(gameObject);
        }

        private void SetOn(bool value)
        {
            // Setting the same value does nothing; a new value is applied instantly and raises no
            // onValueChanged.
            if (value == m_isOn)
                return;
            m_isOn = value;
            ImmediateUpdate();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_selectable.interactable)
                return;
            Toggle();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!_selectable.interactable)
                return;
            Toggle();
        }

        public void Toggle()
        {
            m_isOn = !m_isOn;
            m_onValueChanged.Invoke(isOn);
            Animate();
        }

        private void ImmediateUpdate()
        {
            // Off puts the handle's anchors at x 0 with an empty fill; on puts them at x 1 with a
            // full fill.
            int position = m_isOn ? 1 : 0;
            _handle.anchorMin = new Vector2(position, 0.5f);
            _handle.anchorMax = new Vector2(position, 0.5f);
            _fill.fillAmount = position;
        }

        private void Animate()
        {
            // When the object is inactive the tween is skipped, and OnEnable later snaps the
            // handle to the stored state.
            if (!gameObject.activeSelf)
                return;

            // Cancelling first keeps two tweens from fighting when the toggle is clicked quickly.
            LeanTween.cancel(gameObject);

            Vector2 anchorMin = _handle.anchorMin;
            Vector2 anchorMax = _handle.anchorMax;
            // The tween starts from the handle's current x, so a reversal mid-animation carries on
            // from where the handle is. For example, turning on from 0 runs from 0 to 1 over
            // _transitionTime seconds, driving the anchors and the fill together.
            LeanTween.value(gameObject, (val) =>
            {
                anchorMin.x = val;
                anchorMax.x = val;
                _handle.anchorMin = anchorMin;
                _handle.anchorMax = anchorMax;
                _fill.fillAmount = val;
            }, anchorMin.x, m_isOn ? 1 : 0, _transitionTime);
        }
    }
}
