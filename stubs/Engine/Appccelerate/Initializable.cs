// Stand-in for the Appccelerate.StateMachine library: a value that may not have been set yet, used
// for the current state in saving and loading.
using System;

namespace Appccelerate.StateMachine.Infrastructure {
    public interface IInitializable<T> {
        bool IsInitialized { get; }

        /// <summary>
        /// Throws InvalidOperationException when no value has been set.
        /// </summary>
        T ExtractOrThrow();
    }

    public class Initializable<T> : IInitializable<T> {
        private readonly T value;

        private Initializable(bool isInitialized, T value) {
            this.IsInitialized = isInitialized;
            this.value = value;
        }

        public bool IsInitialized { get; }

        public static Initializable<T> Initialized(T value) {
            return new Initializable<T>(true, value);
        }

        internal static Initializable<T> Uninitialized() {
            return new Initializable<T>(false, default(T));
        }

        public T ExtractOrThrow() {
            if (!this.IsInitialized) {
                throw new InvalidOperationException("The value is not initialized.");
            }
            return this.value;
        }
    }
}
