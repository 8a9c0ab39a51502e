using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using SharedCode;

namespace ObviLin.Droid.Common
{
	/// <summary>
	/// Android-side helpers for list rows: a title with the author after it, and card or bank
	/// icons.
	/// </summary>
	public static class Extension
	{
		/// <summary>
		/// Appends the author to the title in a smaller, grey text (size in dip). A missing author
		/// gives the title alone.
		/// </summary>
		public static SpannableString TailAuthorName(this string title, string author, EPColor colour = null, int textSize = 15)
		{
			if (string.IsNullOrEmpty(author))
			{
				return new SpannableString(title ?? "");
			}
			var text = title + " " + author;
			var start = text.Length - author.Length;
			var span = new SpannableString(text);
			span.SetSpan(new ForegroundColorSpan((colour ?? Colour.C_888888).AndroidColor), start, text.Length, SpanTypes.ExclusiveExclusive);
			span.SetSpan(new AbsoluteSizeSpan(textSize, true), start, text.Length, SpanTypes.ExclusiveExclusive);
			return span;
		}

		/// <summary>
		/// Shows the icon for the card or bank type. When the transaction has its own icon URL,
		/// that image is loaded over it. plaidResId is the caller's icon for Plaid.
		/// </summary>
		public static void SetCCImage(this ImageView imageView, TransactionTemplateIconEnum? icon, string iconUrl = null, int plaidResId = 0)
		{
			imageView.SetImageResource(PTools.GetCCImageID(icon, plaidResId));
			if (!string.IsNullOrEmpty(iconUrl))
			{
				Glide.With(imageView).Load(iconUrl).Into(imageView);
			}
		}

		/// <summary>
		/// Adds the child only when there is one; ViewItem.GenerateItem returns null for a hidden
		/// field.
		/// </summary>
		public static void AddView2(this ViewGroup group, View child)
		{
			if (child != null)
			{
				group.AddView(child);
			}
		}

		/// <summary>
		/// Lets a layout's rules be given in an object initializer: AddRules = new[] { ... }.
		/// </summary>
		extension(RelativeLayout.LayoutParams layoutParams)
		{
			public LayoutRules[] AddRules
			{
				set
				{
					foreach (var rule in value)
					{
						layoutParams.AddRule(rule);
					}
				}
			}
		}
	}
}
