using System;
using System.Collections.Generic;

namespace JaltaTec
{
    /// <summary>
    /// Keeps the app's input state, "Default" while viewing and "HUD" while the menu is open: a
    /// switch runs the change subscriptions, and an input event reaches only the subscribers of
    /// the current state.
    /// </summary>
    public class StateManager : MonoSingleton<StateManager>
    {
        private string _currentState = "Default";

        private readonly Dictionary<string, Action> _stateEnteredHandlers = new Dictionary<string, Action>();
        private readonly Dictionary<(string, string), Action> _stateChangedHandlers = new Dictionary<(string, string), Action>();
        private readonly Dictionary<(string, InputType, Type), Delegate> _inputHandlers = new Dictionary<(string, InputType, Type), Delegate>();

        /// <summary>
        /// Setting the current state again changes nothing and runs no subscription.
        /// </summary>
        public void SetState(string state)
        {
            if (state == _currentState)
                return;

            var previousState = _currentState;
            _currentState = state;

            if (_stateChangedHandlers.TryGetValue((previousState, state), out var onChanged))
                onChanged();
            if (_stateEnteredHandlers.TryGetValue(state, out var onEntered))
                onEntered();
        }

        /// <summary>
        /// Runs the handler each time the state switches to the given one.
        /// </summary>
        public void SubscribeToStateChangeEvent(string state, Action handler)
        {
            _stateEnteredHandlers.TryGetValue(state, out var handlers);
            _stateEnteredHandlers[state] = handlers + handler;
        }

        /// <summary>
        /// Runs the handler each time the state switches from one given state to the other.
        /// </summary>
        public void SubscribeToStateChangeEvent(string fromState, string toState, Action handler)
        {
            _stateChangedHandlers.TryGetValue((fromState, toState), out var handlers);
            _stateChangedHandlers[(fromState, toState)] = handlers + handler;
        }

        public void SubscribeToStateInputEvent<T>(InputType inputType, Action<T> handler, params string[] states)
        {
            foreach (var state in states)
            {
                var key = (state, inputType, typeof(T));
                _inputHandlers.TryGetValue(key, out var handlers);
                _inputHandlers[key] = Delegate.Combine(handlers, handler);
            }
        }

        public void UnsubscribeFromStateInputEvent<T>(InputType inputType, Action<T> handler, params string[] states)
        {
            foreach (var state in states)
            {
                var key = (state, inputType, typeof(T));
                if (!_inputHandlers.TryGetValue(key, out var handlers))
                    continue;

                handlers = Delegate.Remove(handlers, handler);
                if (handlers == null)
                    _inputHandlers.Remove(key);
                else
                    _inputHandlers[key] = handlers;
            }
        }

        /// <summary>
        /// Hands the input to the handlers subscribed for this input type and argument type in the
        /// current state only.
        /// </summary>
        public void RaiseInputEvent<T>(InputType inputType, T args)
        {
            if (_inputHandlers.TryGetValue((_currentState, inputType, typeof(T)), out var handlers))
                ((Action<T>)handlers)(args);
        }
    }
}
