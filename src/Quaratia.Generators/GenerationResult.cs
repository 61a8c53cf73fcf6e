/*
 * Tells whether a generation ran to completion or was cancelled, with an optional aggregate error;
 * Cancel and Finish each build one with that flag set.
 */
namespace Quaratia.Generators {
	public struct GenerationResult {
		public bool RunToCompletion { get; private set; }
		public PackageAggregateException Error;
		public static GenerationResult Cancel(PackageAggregateException exception = null) {
			return new GenerationResult {
				RunToCompletion = false,
				Error = exception
			};
		}
		public static GenerationResult Finish(PackageAggregateException exception = null) {
			return new GenerationResult {
				RunToCompletion = true,
				Error = exception
			};
		}
	}
}
