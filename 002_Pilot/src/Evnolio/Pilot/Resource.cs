#pragma warning disable 1591

#region Designer generated code

using Android.Runtime;

namespace Evnolio.Pilot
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
#pragma warning restore 1591
#endregion
