// Stand-in for the Appccelerate.StateMachine library: a defined state, with its entry and exit
// actions and its transitions by event.
using System;
using System.Collections.Generic;

namespace Appccelerate.StateMachine.Machine.States {
    public interface IStateDefinition<TState, TEvent> {
        TState Id { get; }
    }

    internal class StateDefinition<TState, TEvent> : IStateDefinition<TState, TEvent> {
        public StateDefinition(TState id) {
            this.Id = id;
        }

        public TState Id { get; }

        public List<Action> EntryActions { get; } = new List<Action>();

        public List<Action> ExitActions { get; } = new List<Action>();

        public Dictionary<TEvent, StateDefinition<TState, TEvent>> Transitions { get; } = new Dictionary<TEvent, StateDefinition<TState, TEvent>>();
    }
}
