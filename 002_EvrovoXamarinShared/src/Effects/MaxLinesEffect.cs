/*
 * Routing effect resolved by SharedEffects.MaxLinesEffect, with four attached properties, three of
 * them readable through static getters.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;


namespace Evrovo.Xamarin.Shared.Effects
{
	public class MaxLinesEffect : RoutingEffect
	{
		public MaxLinesEffect() : base("SharedEffects.MaxLinesEffect")
		{

		}
		/// <summary>
		/// Defaults: MaxLines 1, EllipsisMaxLines and EllipsisFontSize -1, EllipsisApplied false; a
		/// view that never sets them reads these values.
		/// </summary>
		public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create("MaxLines", typeof(int), typeof(MaxLinesEffect), 1);
		public static readonly BindableProperty EllipsisMaxLinesProperty = BindableProperty.Create("EllipsisMaxLines", typeof(int), typeof(MaxLinesEffect), -1);
		public static readonly BindableProperty EllipsisFontSizeProperty = BindableProperty.Create("EllipsisFontSize", typeof(int), typeof(MaxLinesEffect), -1);
		/// <summary>
		/// Registered under the name EllipsisAppliedProperty, unlike the others, and has no getter
		/// in this class.
		/// </summary>
		public static readonly BindableProperty EllipsisAppliedProperty = BindableProperty.Create("EllipsisAppliedProperty", typeof(bool), typeof(MaxLinesEffect), false);


		public static int GetMaxLines(BindableObject view)
		{
			return (int)view.GetValue(MaxLinesProperty);
		}
		
		public static int GetEllipsisMaxLines(BindableObject view)
		{
			return (int)view.GetValue(EllipsisMaxLinesProperty);
		}
		
		public static int GetEllipsisFontSize(BindableObject view)
		{
			return (int)view.GetValue(EllipsisFontSizeProperty);
		}
	}
}
