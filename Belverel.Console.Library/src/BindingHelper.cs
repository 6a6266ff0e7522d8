using System.Reflection;

namespace Belverel.Console.Library {

	/// <summary>
	/// This class provides the ability to bind to a class for a call to the DLLs
	/// </summary>
	public static class BindingHelper {
		
		/// <summary>
		/// Get Property Value from Objects
		/// </summary>
		public static BindingFlags GetProperty {
			// Public instance members only; static and non-public properties are not matched.
			get {
				return BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty;
			}
		}


		/// <summary>
		/// Set Property Value from Objects
		/// </summary>
		public static BindingFlags SetProperty {
			get {
				return BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty;
			}
		}

		/// <summary>
		/// Invoke a method
		/// </summary>
		public static BindingFlags InvokeMethod {
			get {
				return BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod;
			}
		}

		/// <summary>
		/// Create an instance of an object bound to a given type
		/// </summary>
		public static BindingFlags CreateInstance {
			// The only flag set that adds NonPublic, so non-public constructors can be bound when
			// creating an instance.
			get {
				return BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance;
			}
		}

	}
}
