/*
 * Builds one card page showing a single candidate item for match verification, laid out for an
 * expense, transaction, file or travel entry. OnCreateView returns only an empty padded
 * RelativeLayout, and OnViewCreated fills it with a CardView holding an optional match score, an
 * optional report header, a type-specific icon or thumbnail, and a column of detail rows.
 * AddDetail builds each row, and GetCurrencyString turns amounts into row text. When a target
 * record is supplied, the vendor, date, tax and total rows are compared with it, and a tick marks
 * each value that matches. Tapping a file thumbnail opens a receipt detail page for that one file.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Newtonsoft.Json;
using SharedCode;
using SharedCode.Entity;
using WebService = SharedCode.WebService;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = Android.Graphics.Color;
using Orientation = Android.Widget.Orientation;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// One pager page. The three constructor values are stored as they are and read only when the
    /// view is built, so they must be set before OnViewCreated runs.
    /// </summary>
    class VerifyMatchPagerFragment : Fragment
    {
        /// <summary>
        /// Picks which branch of OnViewCreated builds the body. A value matching none of the four
        /// branches leaves the card with only the score and header.
        /// </summary>
        public WebService.PossibleMatchesItemTypeEnum verifyType;
        /// <summary>
        /// The item shown on this page. Its members are read throughout OnViewCreated without a
        /// null check, so it must not be null.
        /// </summary>
        public VerifyDataEntity data;
        /// <summary>
        /// The record the shown item is compared against. When null, no score label or gradient is
        /// added and every tick condition evaluates false.
        /// </summary>
        private VerifyDataEntity targetData;

        /// <summary>
        /// Only stores the arguments; no views are created here.
        /// </summary>
        public VerifyMatchPagerFragment(WebService.PossibleMatchesItemTypeEnum verifyType, VerifyDataEntity data, VerifyDataEntity targetData) : base()
        {
            this.verifyType = verifyType;
            this.data = data;
            this.targetData = targetData;
        }

        /// <summary>
        /// Returns a bare RelativeLayout padded 15dp on every side. Clipping of children and of
        /// padding is turned off, which lets the card's elevation shadow draw into the padding
        /// instead of being cut at the content edge.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            int pad = Tools.ConvertDpToPixel(15);

            RelativeLayout layout = new RelativeLayout(Context);
            layout.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layout.SetPadding(pad, pad, pad, pad);
            layout.SetClipChildren(false);
            layout.SetClipToPadding(false);
            // OnViewCreated casts this view to RelativeLayout, so the root must stay a
            // RelativeLayout.
            return layout;

        }
        /// <summary>
        /// Builds the card in a fixed order: the card and its inner layout, then the score, then
        /// the report header, then the content column and the type-specific parts. The header must
        /// exist before the branches run, because they read headerViewId to place themselves below
        /// it.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // All sizes are given in dp and converted to pixels once here for reuse below.
            int headerHeight = Tools.ConvertDpToPixel(30);
            int margin = Tools.ConvertDpToPixel(6);
            int margin10 = Tools.ConvertDpToPixel(10);

            // The card gets a generated id and fills the padded root; its 4dp elevation shows as a
            // shadow in the unclipped padding.
            CardView card = new CardView(view.Context);
            card.Id = View.GenerateViewId();
            card.Radius = Tools.ConvertDpToPixel(4);
            card.SetCardBackgroundColor(Colour.C_F5F5F5.AndroidColor);
            card.CardElevation = Tools.ConvertDpToPixel(4);
            card.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            ((RelativeLayout)view).AddView(card);

            // Every other view is placed in this inner RelativeLayout by relative rules, not added
            // to the card directly.
            RelativeLayout layout = new RelativeLayout(view.Context);
            layout.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            card.AddView(layout);

            // Stays 0 when no report header is added. GenerateViewId never returns 0, so each
            // branch tests for a value above 0 before adding a Below rule; otherwise its content
            // starts at the top of the card.
            int headerViewId = 0;
            // The score is only meaningful against a target, so it and its gradient are added only
            // when targetData is present.
            if (targetData != null) //Add score
            {
                TextView txtScore = new TextView(view.Context);
                RelativeLayout.LayoutParams par = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                par.AddRule(LayoutRules.AlignParentLeft);
                par.AddRule(LayoutRules.AlignParentBottom);
                par.SetMargins(margin10, 0, 0, margin10);
                txtScore.LayoutParameters = par;
                // MatchScore is a fraction scaled to a whole percent, for example 0.876 → 87.6 →
                // "88%". Math.Round's default midpoint rule rounds halves to the even number, so
                // 87.5 gives 88 and 86.5 gives 86.
                txtScore.Text = $"{Math.Round(data.MatchScore * 100, 0)}%";
                txtScore.SetTextSize(global::Android.Util.ComplexUnitType.Sp, 18);
                txtScore.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
                txtScore.SetTextColor(Colour.C_2B2B2B.AndroidColor);
                layout.AddView(txtScore);

                // Posted so it runs after the layout pass; building it immediately would read
                // layout.Width and layout.Height as 0 and produce an invisible band.
                layout.Post(() =>
                {
                    Color cBlue = Colour.GetMatchRateColor(data.MatchScore).AndroidColor;
                    Color cLightGray = Colour.C_F5F5F5.AndroidColor;

                    GradientDrawable gradientDrawable = new GradientDrawable();
                    // The gradient runs from bottom-left to top-right. With four evenly spaced
                    // stops and three of them light gray, the score colour fades to gray within
                    // the first third and the rest is flat gray.
                    gradientDrawable.SetOrientation(GradientDrawable.Orientation.BlTr);
                    gradientDrawable.SetColors(new int[] { cBlue, cLightGray, cLightGray, cLightGray });

                    View underline = new View(view.Context);
                    // Half the inner layout's width and its full height, measured after layout
                    // because this code runs in Post.
                    RelativeLayout.LayoutParams layUnderline = new RelativeLayout.LayoutParams(layout.Width / 2, layout.Height);
                    underline.LayoutParameters = layUnderline;
                    underline.Background = gradientDrawable;
                    // Index 0 puts the band first among the children, so it draws behind the score
                    // text and every other view.
                    layout.AddView(underline, 0);
                });
            }

            // A positive ReportID adds a 30dp header strip at the top. Its id is kept in
            // headerViewId so the body can be placed below it.
            if (data.ReportID > 0) //Add report
            {
                RelativeLayout header = new RelativeLayout(view.Context);
                header.Id = View.GenerateViewId();
                headerViewId = header.Id;

                RelativeLayout.LayoutParams layHeader = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, headerHeight);
                layHeader.AddRule(LayoutRules.AlignParentTop);
                header.LayoutParameters = layHeader;
                header.SetBackgroundColor(Colour.C_5CBDFF.AndroidColor);
                layout.AddView(header);

                ImageView icon = new ImageView(view.Context);
                icon.Id = View.GenerateViewId();
                // The icon is 3dp smaller than the header height and centred vertically, so it
                // fits inside the strip.
                layHeader = new RelativeLayout.LayoutParams(headerHeight - Tools.ConvertDpToPixel(3), headerHeight - Tools.ConvertDpToPixel(3));
                layHeader.AddRule(LayoutRules.CenterVertical);
                layHeader.AddRule(LayoutRules.AlignParentLeft);
                layHeader.SetMargins(margin, 0, margin, 0);
                icon.LayoutParameters = layHeader;
                icon.SetImageResource(Resource.Drawable.white_briefcase);
                // A single empty state set matches every view state, so the icon is tinted white
                // in all states.
                icon.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { (int)Color.White });
                header.AddView(icon);

                TextView txtReport = new TextView(view.Context);
                txtReport.Id = View.GenerateViewId();
                txtReport.Text = data.ReportTitle;
                txtReport.SetTextColor(Color.White);
                txtReport.SetTextSize(global::Android.Util.ComplexUnitType.Sp, 16);
                txtReport.SetSingleLine(true);
                // The title stretches from the icon to the right edge on a single line, so a long
                // title is cut rather than wrapped.
                layHeader = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                layHeader.AddRule(LayoutRules.CenterVertical);
                layHeader.AddRule(LayoutRules.RightOf, icon.Id);
                layHeader.AddRule(LayoutRules.AlignParentRight);
                txtReport.LayoutParameters = layHeader;
                txtReport.Gravity = GravityFlags.CenterVertical;
                header.AddView(txtReport);

            }

            // The column is added before its layout params are set; each branch assigns its own
            // params. If no branch matches, the column keeps its default params and stays empty.
            LinearLayout llContent = new LinearLayout(view.Context);
            llContent.Orientation = Orientation.Vertical;
            layout.AddView(llContent);

            // Expense items have no icon, so the column spans the full width with a 10dp left and
            // top margin.
            if (verifyType == WebService.PossibleMatchesItemTypeEnum.Expense)
            {
                RelativeLayout.LayoutParams layExpense = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                layExpense.SetMargins(margin10, margin10, 0, 0);
                if (headerViewId > 0)
                {
                    layExpense.AddRule(LayoutRules.Below, headerViewId);
                }
                llContent.LayoutParameters = layExpense;

                llContent.AddView(AddDetail(view.Context, data.CategoryTitle, false, false, false)); //Category
                // The vendor row gets a tick only when the shown vendor is non-empty and equals
                // the target's. Two empty vendors therefore never count as a match.
                llContent.AddView(AddDetail(view.Context, data.Vendor, true, false, targetData != null && !string.IsNullOrEmpty(data.Vendor) && targetData.Vendor == data.Vendor)); //Vendor
                string date = Lang.Date(data.DateIncurred);
                // Dates are compared after formatting with Lang.Date, so two dates count as
                // matching whenever their formatted text is the same.
                llContent.AddView(AddDetail(view.Context, date, false, false, targetData != null && Lang.Date(targetData.DateIncurred) == date)); //Date

                // The tax and total rows follow one pattern. A tick needs a non-null target amount
                // equal to the shown one. The last argument marks a zero amount as empty, so 0
                // shows as a blank row. A null amount also gives a blank row, because
                // GetCurrencyString returns "" for it.
                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Tax1, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Tax1 != null && targetData.Tax1 == data.Tax1, data.Tax1 == 0));
                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Tax2, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Tax2 != null && targetData.Tax2 == data.Tax2, data.Tax2 == 0));
                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Total, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Total != null && targetData.Total == data.Total, data.Total == 0));
            }
            else if (verifyType == WebService.PossibleMatchesItemTypeEnum.Transaction)
            {
                // Transaction items show a 66dp card or bank icon at the left, with the detail
                // column beside it.
                int iconSize = Tools.ConvertDpToPixel(66);

                ImageView icon = new ImageView(view.Context);
                icon.Id = View.GenerateViewId();
                icon.SetCCImage((TransactionTemplateIconEnum)data.TransactionIcon.Value, data.TransactionIconURL, Resource.Drawable.gray_transaction);
                icon.SetScaleType(ImageView.ScaleType.FitCenter);

                RelativeLayout.LayoutParams layIcon = new RelativeLayout.LayoutParams(iconSize, iconSize);
                if (headerViewId > 0)
                {
                    layIcon.AddRule(LayoutRules.Below, headerViewId);
                }
                layIcon.SetMargins(margin10, margin10, 0, 0);
                icon.LayoutParameters = layIcon;
                layout.AddView(icon);

                // The column sits right of the icon and stretches to the right edge, below the
                // header when there is one.
                layIcon = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                layIcon.SetMargins(margin10, margin10, 0, 0);
                layIcon.AddRule(LayoutRules.RightOf, icon.Id);
                layIcon.AddRule(LayoutRules.AlignParentRight);
                if (headerViewId > 0)
                {
                    layIcon.AddRule(LayoutRules.Below, headerViewId);
                }
                llContent.LayoutParameters = layIcon;

                string txtType = "";
                // Paired codes share one label, so both members of a pair show the same text;
                // Plaid shows the institution's own name and any other code, null included, falls
                // to the default label.
                switch (data.TransactionIcon)
                {
                    case (long)TransactionTemplateIconEnum.AMEX:
                    case (long)TransactionTemplateIconEnum.AMEX2:
                        txtType = Lang.Text(Resource.String.l0798);
                        break;
                    case (long)TransactionTemplateIconEnum.VISA:
                    case (long)TransactionTemplateIconEnum.VISA2:
                        txtType = Lang.Text(Resource.String.l0799);
                        break;
                    case (long)TransactionTemplateIconEnum.MASTERCARD:
                    case (long)TransactionTemplateIconEnum.Mastercard2:
                        txtType = Lang.Text(Resource.String.l0800);
                        break;
                    case (long)TransactionTemplateIconEnum.DISCOVER:
                    case (long)TransactionTemplateIconEnum.Discover2:
                        txtType = Lang.Text(Resource.String.l0801);
                        break;
                    case (long)TransactionTemplateIconEnum.DINERS:
                    case (long)TransactionTemplateIconEnum.DinersClub2:
                        txtType = Lang.Text(Resource.String.l0802);
                        break;
                    case (long)TransactionTemplateIconEnum.JCB:
                    case (long)TransactionTemplateIconEnum.JCB2:
                        txtType = Lang.Text(Resource.String.l0803);
                        break;
                    case (long)TransactionTemplateIconEnum.HSBC:
                    case (long)TransactionTemplateIconEnum.HSBC2:
                        txtType = Lang.Text(Resource.String.l0804);
                        break;
                    case (long)TransactionTemplateIconEnum.Keybank:
                    case (long)TransactionTemplateIconEnum.Keybank2:
                        txtType = Lang.Text(Resource.String.l0805);
                        break;
                    case (long)TransactionTemplateIconEnum.AmerisBank:
                    case (long)TransactionTemplateIconEnum.AmerisBank2:
                        txtType = Lang.Text(Resource.String.l0806);
                        break;
                    case (long)TransactionTemplateIconEnum.BankofAmerica:
                    case (long)TransactionTemplateIconEnum.BankofAmerica2:
                        txtType = Lang.Text(Resource.String.l0807);
                        break;
                    case (long)TransactionTemplateIconEnum.Barclays:
                    case (long)TransactionTemplateIconEnum.Barclays2:
                        txtType = Lang.Text(Resource.String.l0808);
                        break;
                    case (long)TransactionTemplateIconEnum.CentralBank:
                    case (long)TransactionTemplateIconEnum.CentralBank2:
                        txtType = Lang.Text(Resource.String.l0809);
                        break;
                    case (long)TransactionTemplateIconEnum.Chase:
                    case (long)TransactionTemplateIconEnum.Chase2:
                        txtType = Lang.Text(Resource.String.l0810);
                        break;
                    case (long)TransactionTemplateIconEnum.Citibank:
                    case (long)TransactionTemplateIconEnum.Citibank2:
                        txtType = Lang.Text(Resource.String.l0811);
                        break;
                    case (long)TransactionTemplateIconEnum.ObviLin:
                    case (long)TransactionTemplateIconEnum.ObviLin2:
                        txtType = Lang.Text(Resource.String.l0812);
                        break;
                    case (long)TransactionTemplateIconEnum.FirstHorizon:
                    case (long)TransactionTemplateIconEnum.FirstHorizon2:
                        txtType = Lang.Text(Resource.String.l0813);
                        break;
                    case (long)TransactionTemplateIconEnum.WellsFargo:
                    case (long)TransactionTemplateIconEnum.WellsFargo2:
                        txtType = Lang.Text(Resource.String.l0814);
                        break;
                    case (long)TransactionTemplateIconEnum.Jefferson:
                    case (long)TransactionTemplateIconEnum.Jefferson2:
                        txtType = Lang.Text(Resource.String.l1319);
                        break;
                    case (long)TransactionTemplateIconEnum.CPX:
                    case (long)TransactionTemplateIconEnum.CPX2:
                        txtType = Lang.Text(Resource.String.l1320);
                        break;
                    case (long)TransactionTemplateIconEnum.Plaid:
                        txtType = data.InstitutionName;
                        break;
                    default:
                        txtType = Lang.Text(Resource.String.l0815);                    
                        break;
                }

                // The label chosen above heads the column in bold, with no tick.
                llContent.AddView(AddDetail(view.Context, txtType, true, false, false));

                // The template name row is never compared, so it never shows a tick.
                llContent.AddView(AddDetail(view.Context, data.TransactionTemplateName, false, false, false)); //Type
                llContent.AddView(AddDetail(view.Context, data.Vendor, true, false, targetData != null && !string.IsNullOrEmpty(data.Vendor) && targetData.Vendor == data.Vendor)); //Vendor
                string date = Lang.Date(data.DateIncurred);
                llContent.AddView(AddDetail(view.Context, date, false, false, targetData != null && Lang.Date(targetData.DateIncurred) == date)); //Date

                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Tax1, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Tax1 != null && targetData.Tax1 == data.Tax1, data.Tax1 == 0));
                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Tax2, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Tax2 != null && targetData.Tax2 == data.Tax2, data.Tax2 == 0));
                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Total, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Total != null && targetData.Total == data.Total, data.Total == 0));

            }
            else if (verifyType == WebService.PossibleMatchesItemTypeEnum.File)
            {
                // File items show a thumbnail that loads asynchronously, with the detail column to
                // its right.
                ReceiptEntity file = data.GetReceiptEntity();

                ThumbnailView thumbnailView = new ThumbnailView(view.Context);
                thumbnailView.Id = View.GenerateViewId();
                // The 100×120dp base size is scaled by 0.85, giving an 85×102dp box before
                // conversion to pixels.
                float ratio = 0.85f;
                int w = Tools.ConvertDpToPixel(100 * ratio);
                int h = Tools.ConvertDpToPixel(120 * ratio);
                RelativeLayout.LayoutParams layThumbnail = new RelativeLayout.LayoutParams(w, h);
                layThumbnail.SetMargins(margin10, margin10, margin10, margin10);
                if (headerViewId > 0)
                {
                    layThumbnail.AddRule(LayoutRules.Below, headerViewId);
                }

                thumbnailView.LayoutParameters = layThumbnail;
                layout.AddView(thumbnailView);

                ImageView imgView = null;

                // Octet-stream and PDF files get a fixed 80dp centred type icon. Other types,
                // except route types, get an image view that fills the thumbnail. Route types get
                // no image view here, so imgView stays null and only the map added in the callback
                // can fill the box.
                if (file.mime.StartsWith("application/octet") || file.mime.StartsWith("application/pdf"))
                {
                    imgView = new ImageView(view.Context);
                    imgView.SetImageResource(Image.GetImageByMime(file.mime));
                    imgView.SetScaleType(ImageView.ScaleType.FitXy);

                    int iconH = Tools.ConvertDpToPixel(80);
                    layThumbnail = new RelativeLayout.LayoutParams(iconH, iconH);
                    layThumbnail.AddRule(LayoutRules.CenterInParent);
                    imgView.LayoutParameters = layThumbnail;
                    thumbnailView.AddView2(imgView);
                }
                else if (!file.mime.StartsWith("text/route"))
                {
                    imgView = new ImageView(view.Context);
                    imgView.SetImageResource(Image.GetImageByMime(file.mime));
                    imgView.SetScaleType(ImageView.ScaleType.FitXy);
                    imgView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    thumbnailView.AddView2(imgView);
                }

                // When the receipt reports thumbnail dimensions, the layout params are replaced
                // with these sizes. The new params carry only CenterInParent, so the earlier 10dp
                // margins and the Below rule no longer apply.
                if (file.ImageHeightThumb > 0 && file.ImageWidthThumb > 0)
                {
                    layThumbnail = new RelativeLayout.LayoutParams(Tools.ConvertDpToPixel(file.ImageWidthThumb), Tools.ConvertDpToPixel(file.ImageHeightThumb));
                    layThumbnail.AddRule(LayoutRules.CenterInParent);
                    thumbnailView.LayoutParameters = layThumbnail;
                }

                // The spinner is shown until one of the two FromUrl callbacks removes it.
                SharedCode.Loading loading = new SharedCode.Loading(view.Context);
                layThumbnail = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                layThumbnail.AddRule(LayoutRules.CenterInParent);
                loading.LayoutParameters = layThumbnail;
                thumbnailView.AddView2(loading);
                loading.Show();

                // The first callback receives either an image, loaded into imgView through Glide,
                // or a route, drawn as a map. In both cases it then hides and removes the spinner.
                // The second callback only removes the spinner.
                Image.FromUrl(file, Image.Scale.Thumbnail, (img, route, changed) =>
                {
                    if (img != null)
                    {
                        Bumptech.Glide.Glide.With(MainApplication.CurrenyActivity)
                            .Load(img).Into(imgView);
                    }
                    else if (route != null)
                    {
                        // The map is 90dp wide and its view is 128dp tall with a −30dp bottom
                        // margin, although its options are built for 142dp. Turning on child
                        // clipping keeps the map inside the thumbnail's bounds.
                        int mapW = Tools.ConvertDpToPixel(90);
                        thumbnailView.SetClipChildren(true);
                        MapViewGoogle map = new MapViewGoogle(view.Context, GoogleMapHelper.NewOptions(route, mapW, Tools.ConvertDpToPixel(142), true));
                        layThumbnail = new RelativeLayout.LayoutParams(mapW, Tools.ConvertDpToPixel(128));
                        layThumbnail.AddRule(LayoutRules.AlignParentTop);
                        layThumbnail.SetMargins(0, 0, 0, -Tools.ConvertDpToPixel(30));
                        map.LayoutParameters = layThumbnail;
                        thumbnailView.AddView2(map);
                        map.ShowRoute(route);
                    }

                    loading.Hide();
                    thumbnailView.RemoveView(loading);

                }, () =>
                {
                    loading.Hide();
                    thumbnailView.RemoveView(loading);
                });

                // The tap passes a one-item list holding this receipt as JSON strings, with
                // operation type 0. It is started for a result under the receipt-detail request
                // code.
                thumbnailView.Click += (s, e) =>
                {
                    Intent intent = new Intent(view.Context, typeof(ReceiptDetailPage));
                    List<ReceiptEntity> list = new List<ReceiptEntity>() { file };
                    intent.PutStringArrayListExtra(CommonActivity.KEY_ReceiptList, list?.Select(c => JsonConvert.SerializeObject(c)).ToList());
                    intent.PutExtra(CommonActivity.KEY_OpType, 0L); //View
                    StartActivityForResult(intent, CommonActivity.REQUEST_ReceiptDetailPage);
                };

                // The column sits right of the thumbnail, stretches to the right edge, and sits
                // below the header when there is one.
                RelativeLayout.LayoutParams layExpense = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                layExpense.SetMargins(0, margin10, 0, 0);
                layExpense.AddRule(LayoutRules.RightOf, thumbnailView.Id);
                layExpense.AddRule(LayoutRules.AlignParentRight);
                if (headerViewId > 0)
                {
                    layExpense.AddRule(LayoutRules.Below, headerViewId);
                }

                llContent.LayoutParameters = layExpense;

                // The file name row may wrap to two lines, is never compared, and shows no tick.
                llContent.AddView(AddDetail(view.Context, data.FileName, false, false, false, false, false, 2));
                // Passing lines = 0 skips SetMaxLines, so the vendor text here is not limited to
                // one line.
                llContent.AddView(AddDetail(view.Context, data.Vendor, true, false, targetData != null && !string.IsNullOrEmpty(data.Vendor) && targetData.Vendor == data.Vendor, false, false, 0));
                string date = Lang.Date(data.DateIncurred);
                llContent.AddView(AddDetail(view.Context, date, false, false, targetData != null && Lang.Date(targetData.DateIncurred) == date)); //Date

                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Tax1, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Tax1 != null && targetData.Tax1 == data.Tax1, data.Tax1 == 0));
                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Tax2, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Tax2 != null && targetData.Tax2 == data.Tax2, data.Tax2 == 0));
                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Total, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Total != null && targetData.Total == data.Total, data.Total == 0));
            }
            else if (verifyType == WebService.PossibleMatchesItemTypeEnum.Travel)
            {
                // Travel items show a 66dp icon loaded from app assets, chosen by trip type and
                // icon code.
                int iconH = Tools.ConvertDpToPixel(66);

                string imgId = "";
                string iconCode = data.IconCode;

                // A blank or whitespace icon code falls back to "other", so every non-fee path
                // still names an asset file.
                if (string.IsNullOrWhiteSpace(iconCode))
                {
                    iconCode = "other";
                }

                // TripType 1 to 4 picks the air, hotel, car or rail folder, 5 uses one fixed
                // booking-fee image, and any other value uses the air "other" image. For example,
                // TripType 2 with IconCode "abc" gives "travel/hotel/abc.png".
                if (data.TripType == 1)
                {
                    imgId = $"travel/air/{iconCode}.png";
                }
                else if (data.TripType == 2)
                {
                    imgId = $"travel/hotel/{iconCode}.png";
                }
                else if (data.TripType == 3)
                {
                    imgId = $"travel/car/{iconCode}.png";
                }
                else if (data.TripType == 4)
                {
                    imgId = $"travel/rail/{iconCode}.png";
                }
                else if (data.TripType == 5)
                {
                    imgId = "travel/bookingfee.png";
                }
                else
                {
                    imgId = "travel/air/other.png";
                }

                ImageView icon = new ImageView(view.Context);
                icon.Id = Android.Views.View.GenerateViewId();
                // The asset path is resolved by PTools.GetAssets and set as a bitmap.
                icon.SetImageBitmap(PTools.GetAssets(imgId));

                RelativeLayout.LayoutParams layIcon = new RelativeLayout.LayoutParams(iconH, iconH);
                layIcon.SetMargins(margin10, margin10, margin10, margin10);
                if (headerViewId > 0)
                {
                    layIcon.AddRule(LayoutRules.Below, headerViewId);
                }
                icon.LayoutParameters = layIcon;
                layout.AddView(icon);

                // The column sits right of the icon with a 10dp top margin and no side margin,
                // because the icon already carries margins on all sides.
                layIcon = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                layIcon.SetMargins(0, margin10, 0, 0);
                layIcon.AddRule(LayoutRules.RightOf, icon.Id);
                layIcon.AddRule(LayoutRules.AlignParentRight);
                if (headerViewId > 0)
                {
                    layIcon.AddRule(LayoutRules.Below, headerViewId);
                }
                llContent.LayoutParameters = layIcon;

                // The trip name heads the column and is never compared.
                llContent.AddView(AddDetail(view.Context, data.TripName, false, false, false));//Travel Name
                llContent.AddView(AddDetail(view.Context, data.Vendor, true, false, targetData != null && !string.IsNullOrEmpty(data.Vendor) && targetData.Vendor == data.Vendor)); //Vendor
                string date = Lang.Date(data.DateIncurred);
                llContent.AddView(AddDetail(view.Context, date, false, false, targetData != null && Lang.Date(targetData.DateIncurred) == date)); //Date

                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Tax1, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Tax1 != null && targetData.Tax1 == data.Tax1, data.Tax1 == 0));
                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Tax2, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Tax2 != null && targetData.Tax2 == data.Tax2, data.Tax2 == 0));
                llContent.AddView(AddDetail(view.Context, GetCurrencyString(data.Total, data.CurrencyCode, data.GuessedCurrencyCode), false, true, targetData != null && targetData.Total != null && targetData.Total == data.Total, data.Total == 0));
            }

        }

        /// <summary>
        /// Turns an optional amount into row text. Null gives "". An explicit currency code gives
        /// formatted currency. Otherwise a guessed code gives formatted currency with a trailing
        /// "*" to mark the guess. With neither code, the number is printed with two decimals via
        /// ToFixed(2).
        /// </summary>
        private string GetCurrencyString(decimal? value, string currencyCode, string guessedCurrencyCode)
        {
            if (value != null)
            {
                if (!string.IsNullOrEmpty(currencyCode))
                {
                    return Currency.GetCurrencyString(value.Value, currencyCode, true);
                }
                else if(!string.IsNullOrEmpty(guessedCurrencyCode))
                {
                    return $"{Currency.GetCurrencyString(value.Value, guessedCurrencyCode, true)}*";
                }
                else
                {
                    return value.Value.ToFixed(2);
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Builds one detail row: a text line with an optional tick at the right. isFar aligns the
        /// text to the end, isChecked adds the tick, and lines caps the line count only when above
        /// 0. Empty text is shown as a blank row, unless skipEmpty is set, in which case an empty
        /// container is returned.
        /// </summary>
        private RelativeLayout AddDetail(Context context, string text, bool isBold, bool isFar, bool isChecked, bool isEmpty = false, bool skipEmpty = false, int lines = 1)
        {
            RelativeLayout layout = new RelativeLayout(context);
            layout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            // Null or empty text and the isEmpty flag are treated the same. The non-short-circuit
            // "|" just evaluates both booleans.
            if (string.IsNullOrEmpty(text) | isEmpty)
            {
                if (skipEmpty)
                {
                    return layout;
                }
                else
                {
                    // A single space keeps the TextView one line tall, so the row keeps its height
                    // instead of collapsing.
                    text = " ";
                }
            }

            // 2dp is applied as top and bottom padding of the text, not as a margin.
            int topMargin = Tools.ConvertDpToPixel(2);

            TextView labDetail = new TextView(context);
            labDetail.Text = text;
            if (lines > 0)
            {
                labDetail.SetMaxLines(lines);
            }
            labDetail.TextAlignment = isFar ? TextAlignment.ViewEnd : TextAlignment.ViewStart;
            labDetail.SetTextSize(global::Android.Util.ComplexUnitType.Sp, 14);
            labDetail.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            labDetail.SetPadding(0, topMargin, 0, topMargin);

            if (isBold)
            {
                labDetail.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
            }

            RelativeLayout.LayoutParams lay = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lay.AddRule(LayoutRules.AlignParentTop);
            // Reserves 26dp at the right edge whether or not a tick is shown, so the text width is
            // the same in checked and unchecked rows.
            lay.SetMargins(0, 0, Tools.ConvertDpToPixel(26), 0);
            labDetail.LayoutParameters = lay;
            layout.AddView(labDetail);

            // The tick is a 22dp icon, centred vertically and aligned to the right edge with 4dp
            // margins.
            if (isChecked)
            {
                ImageView icon = new ImageView(context);
                icon.Id = Android.Views.View.GenerateViewId();
                icon.SetImageResource(Resource.Drawable.filled_tick);
                // As with the header icon, one empty state set applies this fixed tint in every
                // state.
                icon.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { (int)Colour.C_14C84B.AndroidColor });
                icon.SetScaleType(ImageView.ScaleType.FitCenter);
                var mgn = Tools.ConvertDpToPixel(4);
                var h = Tools.ConvertDpToPixel(22);
                lay = new RelativeLayout.LayoutParams(h, h);
                lay.AddRule(LayoutRules.AlignParentRight);
                lay.AddRule(LayoutRules.CenterVertical);
                lay.SetMargins(mgn, 0, mgn, 0);
                icon.LayoutParameters = lay;
                layout.AddView(icon);
            }

            return layout;

        }

    }
}
