/*
 * Adds four test properties to InputManager for begin, end and per-hand press; each getter reads
 * the base flag, while each setter writes a separate mock field.
 */
using JaltaTec.InputManagement;
using UnityEngine;

namespace JaltaTec.TestExtensions
{
	public class InputManagerTestExtension : InputManager
	{
		public bool MockInputBegan { get => inputBegan ; set => inputBeganMock = value; }
		public bool MockInputEnd { get => inputEnd; set => inputEndMock = value; }
		public bool MockRightHandPress { get => rightHandPress; set => rightHandPressMock = value; }
		public bool MockLeftHandPress { get => leftHandPress; set => leftHandPressMock = value; }

		public void SetHandnessToRight(bool rightHand) {
		}
	}

}
