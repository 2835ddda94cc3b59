#pragma warning disable 1591

#region Designer generated code

using Android.Runtime;

namespace Pilot
{
	public partial class Resource
	{

		public partial class Style
		{

			/// <summary>
			/// Static constructor runs once before first use, refreshing resource ID values.
			/// </summary>
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			/// <summary>
			/// Private constructor prevents instances; members are accessed statically.
			/// </summary>
			private Style() {
			}
		}
	}
}

// Kept so that the `using Evnolio.Pilot;` directives of older files still resolve.
namespace Evnolio.Pilot
{
}
#pragma warning restore 1591
#endregion
