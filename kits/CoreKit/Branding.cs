using System;

namespace TELTATRO.CoreKit
{
	#region Brand

	/// <summary>
	/// The products that share this licensing kit. The brand selects the product code sent to the
	/// activation server and some wizard texts.
	/// </summary>
	public enum Brand
	{
		TorbeTra,
		TorbeTraHelp,
		TorbeTraFreeReview,
		TordeNor
	}

	#endregion Brand

	#region Branding

	/// <summary>
	/// The brand of the running program (set by the host, TorbeTra by default) and the product
	/// codes of the brands:
	/// <list type="table">
	/// <item><term>TorbeTra</term><description>"TT"</description></item>
	/// <item><term>TorbeTraHelp</term><description>"TTH"</description></item>
	/// <item><term>TorbeTraFreeReview</term><description>"TTFR"</description></item>
	/// <item><term>TordeNor</term><description>"TN"</description></item>
	/// </list>
	/// </summary>
	public static class Branding
	{
		public static Brand Name { get; set; } = Brand.TorbeTra;

		public static string GetProductCodeForBrand( Brand brand )
		{
			switch ( brand )
			{
				case Brand.TorbeTra:
					return "TT";
				case Brand.TorbeTraHelp:
					return "TTH";
				case Brand.TorbeTraFreeReview:
					return "TTFR";
				case Brand.TordeNor:
					return "TN";
				default:
					throw new ArgumentOutOfRangeException( nameof( brand ) );
			}
		}
	}

	#endregion Branding
}
