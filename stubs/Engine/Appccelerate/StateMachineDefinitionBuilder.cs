// Stand-in for the Appccelerate.StateMachine library: the fluent definition of states, their
// entry and exit actions and their transitions, and the definition that creates the machine.
using System;
using System.Collections.Generic;
using Appccelerate.StateMachine.Machine.States;

namespace Appccelerate.StateMachine.Machine {
    /// <summary>
    /// Context handed to EnteredInitialState.
    /// </summary>
    public interface ITransitionContext<TState, TEvent> {
    }

    /// <summary>
    /// Has no members in this stub, unlike Appccelerate's transition context, which exposes the
    /// state and event being handled.
    /// </summary>
    internal class TransitionContext<TState, TEvent> : ITransitionContext<TState, TEvent> {
    }

    public class StateMachineDefinitionBuilder<TState, TEvent> {
        private readonly Dictionary<TState, StateDefinition<TState, TEvent>> states = new Dictionary<TState, StateDefinition<TState, TEvent>>();
        private TState initialStateId;

        public void WithInitialState(TState initialState) {
            this.initialStateId = initialState;
        }

        /// <summary>
        /// A state can be opened any number of times; actions and transitions add up.
        /// </summary>
        public StateBuilder<TState, TEvent> In(TState state) {
            return new StateBuilder<TState, TEvent>(this, this.GetOrAddState(state));
        }

        public StateMachineDefinition<TState, TEvent> Build() {
            this.GetOrAddState(this.initialStateId);
            return new StateMachineDefinition<TState, TEvent>(this.states, this.initialStateId);
        }

        internal StateDefinition<TState, TEvent> GetOrAddState(TState id) {
            StateDefinition<TState, TEvent> state;
            if (!this.states.TryGetValue(id, out state)) {
                state = new StateDefinition<TState, TEvent>(id);
                this.states.Add(id, state);
            }
            return state;
        }
    }

    public class StateBuilder<TState, TEvent> {
        private readonly StateMachineDefinitionBuilder<TState, TEvent> builder;
        private readonly StateDefinition<TState, TEvent> state;

        internal StateBuilder(StateMachineDefinitionBuilder<TState, TEvent> builder, StateDefinition<TState, TEvent> state) {
            this.builder = builder;
            this.state = state;
        }

        public StateBuilder<TState, TEvent> ExecuteOnEntry(Action action) {
            this.state.EntryActions.Add(action);
            return this;
        }

        public StateBuilder<TState, TEvent> ExecuteOnExit(Action action) {
            this.state.ExitActions.Add(action);
            return this;
        }

        public TransitionBuilder<TState, TEvent> On(TEvent eventId) {
            return new TransitionBuilder<TState, TEvent>(this, eventId);
        }

        internal void AddTransition(TEvent eventId, TState target) {
            this.state.Transitions[eventId] = this.builder.GetOrAddState(target);
        }
    }

    public class TransitionBuilder<TState, TEvent> {
        private readonly StateBuilder<TState, TEvent> source;
        private readonly TEvent eventId;

        internal TransitionBuilder(StateBuilder<TState, TEvent> source, TEvent eventId) {
            this.source = source;
            this.eventId = eventId;
        }

        /// <summary>
        /// Returns the source state, so further transitions can follow.
        /// </summary>
        public StateBuilder<TState, TEvent> Goto(TState target) {
            this.source.AddTransition(this.eventId, target);
            return this.source;
        }
    }

    public class StateMachineDefinition<TState, TEvent> {
        private readonly Dictionary<TState, StateDefinition<TState, TEvent>> states;
        private readonly TState initialStateId;

        internal StateMachineDefinition(Dictionary<TState, StateDefinition<TState, TEvent>> states, TState initialStateId) {
            this.states = states;
            this.initialStateId = initialStateId;
        }

        public PassiveStateMachine<TState, TEvent> CreatePassiveStateMachine() {
            return new PassiveStateMachine<TState, TEvent>(this.states, this.initialStateId);
        }
    }
}
