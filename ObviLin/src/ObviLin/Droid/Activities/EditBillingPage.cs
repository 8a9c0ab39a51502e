/*
 * Builds a billing form where a card preview and the name, number and expiry fields feed one
 * BillingEntity that a BillingController saves. Each field's change callback copies its cleaned
 * value into the entity and then calls EntityUpdated. EntityUpdated re-validates all three fields,
 * enables or dims the Save menu item, and redraws the card preview. OnCreate lays out the controls
 * and then loads stored billing data asynchronously, which replaces the entity. The Save item only
 * exists after OnCreateOptionsMenu, so code that can run earlier reaches it through
 * null-conditional calls.
 */
using System;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
	[Activity(Label = "@string/m_711", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	class EditBillingPage : CommonLinearLayoutActivity
	{
		/// <summary>
		/// Starts as an empty entity so field callbacks that fire before the stored data arrives
		/// still have an object to write into.
		/// </summary>
		private BillingEntity be = new BillingEntity();
		private InputItemTextField txtCardName, txtCardNumber, txtExpiry;
		private CreditCardView ccView;
		private IMenuItem btnSave;
		/// <summary>
		/// Expiry text as left by the previous UpdateCardExpiry call; it is compared with the new
		/// text to tell a deleted slash apart from new typing.
		/// </summary>
		private string ccExpiry = "";

		private SharedCode.Controller.BillingController billingController;
		/// <summary>
		/// Set on the first focus change of the number field; until then UpdateCardNumber neither
		/// filters nor stores non-empty text.
		/// </summary>
		private bool cardNumberClicked;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			Title = Lang.Get("m_1720", "Billing Information");

			billingController = new SharedCode.Controller.BillingController();

			ccView = new CreditCardView(this);
			layout.AddView(ccView);

			txtCardName = new InputItemTextField(this, "Name on Card", false, false, "", ValidateType.EmptyText, UpdateCardName, null, true, null, false);
			layout.AddView(txtCardName);

			txtCardNumber = new InputItemTextField(this, "Card Number", false, false, "", ValidateType.EmptyText, UpdateCardNumber, null, true, null, false);
			txtCardNumber.txt.SetRawInputType(InputTypes.ClassNumber);
			// Any focus change, gained or lost, turns on filtering in UpdateCardNumber and runs it
			// at once.
			txtCardNumber.txt.FocusChange += (s, e) =>
			{
				cardNumberClicked = true;
				UpdateCardNumber();
			};
			layout.AddView(txtCardNumber);

			txtExpiry = new InputItemTextField(this, "Expiration", false, false, "", ValidateType.EmptyText, UpdateCardExpiry, null, true, null, false);
			txtExpiry.txt.SetRawInputType(InputTypes.ClassDatetime | InputTypes.DatetimeVariationDate);
			txtExpiry.txt.ImeOptions = ImeAction.Done;
			txtExpiry.txt.Hint = "MM/YY";
			layout.AddView(txtExpiry);

			var lblCards = new TextView(this);
			lblCards.SetText(Resource.String.m_1725);
			lblCards.SetTextColor(SharedCode.Colour.C_2B2B2B.AndroidColor);
			var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			lp.AddRule(LayoutRules.CenterHorizontal);
			lp.TopMargin = Dp30;
			lblCards.LayoutParameters = lp;
			lblCards.Gravity = GravityFlags.CenterHorizontal;
			layout.AddView(lblCards);

			var cLayout = new LinearLayout(this);
			cLayout.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			cLayout.Orientation = Orientation.Horizontal;
			cLayout.SetGravity(GravityFlags.CenterHorizontal);
			layout.AddView(cLayout);

			var imgParam = new RelativeLayout.LayoutParams(Dp50, Dp50);
			imgParam.SetMargins(Dp6, Dp6, Dp6, Dp6);
			var img1 = new ImageView(this);
			img1.SetImageResource(Resource.Drawable.credit_card_visa);
			img1.LayoutParameters = imgParam;
			cLayout.AddView(img1);

			var img2 = new ImageView(this);
			img2.SetImageResource(Resource.Drawable.credit_card_mastercard);
			img2.LayoutParameters = imgParam;
			cLayout.AddView(img2);

			var img3 = new ImageView(this);
			img3.SetImageResource(Resource.Drawable.credit_card_amex);
			img3.LayoutParameters = imgParam;
			cLayout.AddView(img3);

			LoadBillingInformation();
		}

		private async void LoadBillingInformation()
		{
			// Control returns to OnCreate at this await, and the fields are filled once the
			// controller answers; the fetched entity replaces the placeholder, so values stored in
			// it before then are dropped.
			be = await billingController.GetBillingInformation();
			txtCardName.SetValue(be.CreditCardName, true);
			txtCardNumber.SetValue(be.CreditCardNumber, true);
			txtExpiry.SetValue(be.CreditCardExpiry4Display(), true);
		}

		void UpdateCardName()
		{
			be.CreditCardName = txtCardName?.GetValue();
			EntityUpdated();
		}

		void UpdateCardNumber()
		{
			if (!string.IsNullOrEmpty(txtCardNumber?.GetValue()))
			{
				// Do not allow non numeric chars
				if (cardNumberClicked)
				{
					string card = txtCardNumber?.GetValue();
					string newCard = "";
					// Keeps only digits and spaces; if anything was removed, the field text is
					// rewritten and the cursor moved to the end.
					foreach (var c in card.ToCharArray())
					{
						if ((c >= '0' && c <= '9') || c == ' ')
						{
							newCard += c;
						}
					}
					if (card != newCard)
					{
						card = newCard;
						txtCardNumber.txt.Text = newCard;
						txtCardNumber.txt.SetSelection(newCard.Length);
					}

					be.CreditCardNumber = card;
					// The first digit picks the brand: 3 gives American Express, 4 Visa, 5
					// MasterCard and anything else Indeterminate; e.g. "4111 1111" is stored as
					// Visa.
					switch (card.Substring(0, 1))
					{
						case "3":
							// American Express
							be.CreditCardType = "American Express";
							break;
						case "4":
							// Visa
							be.CreditCardType = "Visa";
							break;
						case "5":
							// MasterCard
							be.CreditCardType = "MasterCard";
							break;
						default:
							// Indeterminate
							be.CreditCardType = "Indeterminate";
							break;
					}
				}
			}
			else
			{
				// Clearing the field empties the stored number but leaves the last card type in
				// place.
				be.CreditCardNumber = "";
			}

			EntityUpdated();
		}

		void UpdateCardExpiry()
		{
			if (!string.IsNullOrEmpty(txtExpiry?.GetValue()))
			{
				string exp = txtExpiry?.GetValue();
				string newExp = "";
				foreach (var c in exp.ToCharArray())
				{
					if ((c >= '0' && c <= '9') || c == '/')
					{
						newExp += c;
					}
				}
				if (exp != newExp)
				{
					exp = newExp;
					txtExpiry.txt.Text = newExp;
					txtExpiry.txt.SetSelection(newExp.Length);
				}

				// ADD IN THE /
				if(ccExpiry.EndsWith("/") && ccExpiry.Substring(0, ccExpiry.Length - 1) == exp)
                {
					// The previous text ended in a slash and removing it gives the current text,
					// so the user deleted the slash; the digit before it goes too, e.g. "12/"
					// backspaced to "12" becomes "1".
					exp = exp.Substring(0, exp.Length - 1);
					txtExpiry.txt.Text = exp;
					txtExpiry.txt.SetSelection(exp.Length);
                }
				else if(exp.IndexOf("/") == -1 && exp.Length >= 2)
                {
					// With no slash yet and at least two characters, a slash goes after the
					// second: "12" becomes "12/" and "1225" becomes "12/25".
					exp = exp.Insert(2, "/");
					txtExpiry.txt.Text = exp;
					txtExpiry.txt.SetSelection(exp.Length);
				}
				ccExpiry = exp;

				// Month and year are read from either side of the slash; a part that is missing or
				// not a number stores 0, e.g. "12/" gives month 12 and year 0.
				string[] parse = exp.Split('/');
				if (parse != null && parse.Length > 0 && int.TryParse(parse[0], out int mon))
				{
					be.CreditCardExpiryMonth = mon;
				}
				else
				{
					be.CreditCardExpiryMonth = 0;
				}

				if (parse != null && parse.Length > 1 && int.TryParse(parse[1], out int yr))
				{
					be.CreditCardExpiryYear = yr;
				}
				else
				{
					be.CreditCardExpiryYear = 0;
				}
			}
			else
			{
				be.CreditCardExpiryMonth = 0;
				be.CreditCardExpiryYear = 0;
			}
			EntityUpdated();
		}

		void EntityUpdated()
		{
			// Validation
			bool valid = true;
			// The number's characters are checked only when the field reports a change, and an
			// empty number does not block saving.
			if (!string.IsNullOrEmpty(txtCardNumber?.GetValue()))
			{
				if (txtCardNumber.changed)
				{
					Regex ccPattern = new Regex("^[0-9 ]*$");
					if (!ccPattern.IsMatch(txtCardNumber.GetValue()))
					{
						valid = false;
					}
				}
			}
			if (string.IsNullOrEmpty(txtExpiry?.GetValue()))
			{
				valid = false;
			}
			else
			{
				// Accepts a month of 01-12 or a single digit 1-9, an optional slash, then a two-
				// or four-digit year.
				Regex dtPattern = new Regex("^(0[1-9]|1[0-2]|[1-9])\\/?([0-9]{4}|[0-9]{2})$");
				if (!dtPattern.IsMatch(txtExpiry.GetValue()))
				{
					valid = false;
				}
				else
				{
					// Check it's not earlier than today's date
					var dt = DateTime.Now;
					// Both dates are counted in months since 2000, so one comparison covers year
					// and month: in March 2025 now is 25*12+3 = 303; "03/25" also gives 303 and
					// passes, while "02/25" gives 302 and fails.
					int now = (dt.Year - 2000) * 12 + dt.Month;
					string[] parts = txtExpiry.GetValue().Split('/');
					int then = int.Parse(parts[1]) * 12 + int.Parse(parts[0]);
					if (now > then)
					{
						valid = false;
					}
				}
			}
			if (string.IsNullOrEmpty(txtCardName?.GetValue()))
			{
				valid = false;
			}
			btnSave?.SetEnabled(valid);
			// Alpha 64 dims the icon to show the disabled state, and 255 restores it.
			btnSave?.Icon.SetAlpha(valid ? 255 : 64);
			ccView?.UpdateCard(be);
		}

		void SaveBillingInfo()
        {
			try
			{
				// Disabled before the request so a second tap cannot send it again; only a true
				// result from the controller sets the session flag and closes the page.
				btnSave.SetEnabled(false);
				btnSave.Icon.SetAlpha(64);
				billingController.SaveBillingInformation(be, (b) =>
				{
					if (b)
					{
						Session.BillingInfoUpdated = true;
						Finish();
					}
				}
				, GetLoading());
			}
			catch (Exception ex)
			{
				// Runs only if starting the save throws; it restores the button and shows the
				// error.
				btnSave.SetEnabled(true);
				btnSave.Icon.SetAlpha(255);
				Popup.Error(ex);
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu(menu);
			// The id is generated at run time, so OnOptionsItemSelected compares against the
			// stored item's id.
			btnSave = menu.Add(0, View.GenerateViewId(), 0, Lang.Get("m_82", "Save")).SetIcon(Resource.Drawable.outline_save_24);
			btnSave.SetShowAsAction(ShowAsAction.Always);
			btnSave?.SetEnabled(false);
			btnSave?.Icon.SetAlpha(64);
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == btnSave.ItemId)
			{
				SaveBillingInfo();
			}
            else if(item.ItemId == Android.Resource.Id.Home)
            {
				// The home/up arrow closes the page without saving.
				Finish();
            }
			return base.OnOptionsItemSelected(item);
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
		}
	}
}
