// Stand-in for the Appccelerate.StateMachine library: the passive state machine, the read-only
// view of it handed to extensions, and the record of a queued event.
using System;
using System.Collections.Generic;
using Appccelerate.StateMachine.Extensions;
using Appccelerate.StateMachine.Infrastructure;
using Appccelerate.StateMachine.Machine;
using Appccelerate.StateMachine.Machine.States;
using Appccelerate.StateMachine.Persistence;

namespace Appccelerate.StateMachine {
    /// <summary>
    /// The state machine as extensions see it.
    /// </summary>
    public interface IStateMachineInformation<TState, TEvent> {
    }

    /// <summary>
    /// An event waiting in the machine's queue.
    /// </summary>
    public class EventInformation<TEvent> {
        public EventInformation(TEvent eventId) {
            this.EventId = eventId;
        }

        public TEvent EventId { get; }
    }

    /// <summary>
    /// Runs transitions on the caller's thread. An event fired while a transition is running (for
    /// example from an entry action) is queued and handled after that transition has finished.
    /// Events fired before Start wait in the queue until Start. An event for which the current state
    /// has no transition is ignored.
    /// </summary>
    public class PassiveStateMachine<TState, TEvent> : IStateMachineInformation<TState, TEvent> {
        private readonly Dictionary<TState, StateDefinition<TState, TEvent>> states;
        private readonly TState initialStateId;
        private readonly List<ExtensionBase<TState, TEvent>> extensions = new List<ExtensionBase<TState, TEvent>>();
        private readonly Queue<EventInformation<TEvent>> queuedEvents = new Queue<EventInformation<TEvent>>();
        private Dictionary<TState, TState> historyStates = new Dictionary<TState, TState>();
        private StateDefinition<TState, TEvent> currentState;
        private bool started;
        private bool executing;

        internal PassiveStateMachine(Dictionary<TState, StateDefinition<TState, TEvent>> states, TState initialStateId) {
            this.states = states;
            this.initialStateId = initialStateId;
        }

        public void AddExtension(ExtensionBase<TState, TEvent> extension) {
            this.extensions.Add(extension);
        }

        /// <summary>
        /// Enters the initial state (entry actions, then EnteredInitialState on every extension)
        /// unless Load has already restored a current state, then handles the queued events.
        /// </summary>
        public void Start() {
            if (this.started) {
                return;
            }
            this.started = true;

            if (this.currentState == null) {
                this.executing = true;
                try {
                    this.currentState = this.states[this.initialStateId];
                    RunActions(this.currentState.EntryActions);
                    ITransitionContext<TState, TEvent> context = new TransitionContext<TState, TEvent>();
                    foreach (ExtensionBase<TState, TEvent> extension in this.extensions) {
                        extension.EnteredInitialState(this, this.initialStateId, context);
                    }
                }
                finally {
                    this.executing = false;
                }
            }

            this.RunQueuedEvents();
        }

        public void Fire(TEvent eventId) {
            this.queuedEvents.Enqueue(new EventInformation<TEvent>(eventId));
            this.RunQueuedEvents();
        }

        /// <summary>
        /// Hands the current state (not initialized before Start or Load), the history states and
        /// the events still queued to the saver.
        /// </summary>
        public void Save(IStateMachineSaver<TState, TEvent> saver) {
            IInitializable<TState> current = this.currentState == null
                ? Initializable<TState>.Uninitialized()
                : Initializable<TState>.Initialized(this.currentState.Id);
            saver.SaveCurrentState(current);
            saver.SaveHistoryStates(new Dictionary<TState, TState>(this.historyStates));
            saver.SaveEvents(this.queuedEvents.ToArray());
        }

        /// <summary>
        /// Sets the current state from the loader without running any action, adds the loaded
        /// events to the queue and calls Loaded on every extension. A loader that returns null for a
        /// part is read as having nothing stored for it. Once the machine is started, the queued
        /// events are handled.
        /// </summary>
        public void Load(IStateMachineLoader<TState, TEvent> loader) {
            IInitializable<TState> loadedCurrentState = loader.LoadCurrentState() ?? Initializable<TState>.Uninitialized();
            IReadOnlyDictionary<TState, TState> loadedHistoryStates = loader.LoadHistoryStates() ?? new Dictionary<TState, TState>();
            IReadOnlyCollection<EventInformation<TEvent>> loadedEvents = loader.LoadEvents() ?? Array.Empty<EventInformation<TEvent>>();

            if (loadedCurrentState.IsInitialized) {
                this.currentState = this.states[loadedCurrentState.ExtractOrThrow()];
            }
            this.historyStates = new Dictionary<TState, TState>(loadedHistoryStates);
            foreach (EventInformation<TEvent> loadedEvent in loadedEvents) {
                this.queuedEvents.Enqueue(loadedEvent);
            }

            foreach (ExtensionBase<TState, TEvent> extension in this.extensions) {
                extension.Loaded(this, loadedCurrentState, loadedHistoryStates, loadedEvents);
            }

            this.RunQueuedEvents();
        }

        private void RunQueuedEvents() {
            if (!this.started || this.executing) {
                return;
            }

            this.executing = true;
            try {
                while (this.queuedEvents.Count > 0) {
                    this.RunTransition(this.queuedEvents.Dequeue().EventId);
                }
            }
            finally {
                this.executing = false;
            }
        }

        /// <summary>
        /// Exit actions of the old state, then entry actions of the new one, then SwitchedState on
        /// every extension.
        /// </summary>
        private void RunTransition(TEvent eventId) {
            StateDefinition<TState, TEvent> oldState = this.currentState;
            StateDefinition<TState, TEvent> newState;
            if (!oldState.Transitions.TryGetValue(eventId, out newState)) {
                return;
            }

            RunActions(oldState.ExitActions);
            this.currentState = newState;
            RunActions(newState.EntryActions);

            foreach (ExtensionBase<TState, TEvent> extension in this.extensions) {
                extension.SwitchedState(this, oldState, newState);
            }
        }

        private static void RunActions(List<Action> actions) {
            foreach (Action action in actions) {
                action();
            }
        }
    }
}
