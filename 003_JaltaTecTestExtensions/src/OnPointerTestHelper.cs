/*
 * Records Unity EventSystem pointer callbacks on its GameObject so tests can check enter, exit,
 * hover and click after simulated input.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JaltaTec.TestExtensions {

	public class OnPointerTestHelper : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

		public bool PointerHover { get; protected set; }
		public bool PointerEntered { get; protected set; }
		public bool PointerExited { get; protected set; }
		public bool PointerClicked { get; protected set; }

		/// <summary>
		/// Counts every enter; unlike the flags, ResetState leaves it untouched.
		/// </summary>
		public int pointerEnterCount = 0;

		public void ResetState() {
			PointerHover = false;
			PointerEntered = false;
			PointerExited = false;
			PointerClicked = false;
		}
		void Start() {
			
		}

		// Update is called once per frame
		void Update() {
			
		}

		public void OnPointerEnter(PointerEventData eventData) {
			PointerEntered = true;
			// Hover drops back to false on exit, whereas PointerEntered stays set until
			// ResetState.
			PointerHover = true;
			pointerEnterCount++;
		}

		public void OnPointerExit(PointerEventData eventData) {
			PointerExited = true;
			PointerHover = false;
		}

		public void OnPointerClick(PointerEventData eventData) {
			PointerClicked = true;
		}
	}

}
