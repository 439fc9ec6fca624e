// Stand-in for the Appccelerate.StateMachine library: the base class of state machine extensions.
// Every member does nothing until overridden.
using System.Collections.Generic;
using Appccelerate.StateMachine.Infrastructure;
using Appccelerate.StateMachine.Machine;
using Appccelerate.StateMachine.Machine.States;

namespace Appccelerate.StateMachine.Extensions {
    public abstract class ExtensionBase<TState, TEvent> {
        /// <summary>
        /// Called after every transition, once the new state's entry actions have run.
        /// </summary>
        public virtual void SwitchedState(IStateMachineInformation<TState, TEvent> stateMachine, IStateDefinition<TState, TEvent> oldState, IStateDefinition<TState, TEvent> newState) {
        }

        /// <summary>
        /// Called at the end of Load with what the loader returned.
        /// </summary>
        public virtual void Loaded(IStateMachineInformation<TState, TEvent> stateMachineInformation, IInitializable<TState> loadedCurrentState, IReadOnlyDictionary<TState, TState> loadedHistoryStates, IReadOnlyCollection<EventInformation<TEvent>> events) {
        }

        /// <summary>
        /// Called by Start after the initial state's entry actions have run.
        /// </summary>
        public virtual void EnteredInitialState(IStateMachineInformation<TState, TEvent> stateMachine, TState state, ITransitionContext<TState, TEvent> context) {
        }
    }
}
