// Stand-in for the Appccelerate.StateMachine library: the interfaces through which a state machine
// saves and loads its current state, history states and queued events.
using System.Collections.Generic;
using Appccelerate.StateMachine.Infrastructure;

namespace Appccelerate.StateMachine.Persistence {
    public interface IStateMachineSaver<TState, TEvent> {
        void SaveCurrentState(IInitializable<TState> currentStateId);

        void SaveHistoryStates(IReadOnlyDictionary<TState, TState> historyStates);

        void SaveEvents(IReadOnlyCollection<EventInformation<TEvent>> events);
    }

    public interface IStateMachineLoader<TState, TEvent> {
        IInitializable<TState> LoadCurrentState();

        IReadOnlyDictionary<TState, TState> LoadHistoryStates();

        IReadOnlyCollection<EventInformation<TEvent>> LoadEvents();
    }
}
