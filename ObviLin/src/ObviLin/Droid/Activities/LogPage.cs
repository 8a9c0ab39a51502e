using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Controller;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// The local debug log (LoggingStore, written by DbController.AddLog from the drive and
    /// location code), oldest first. Shown from Settings to staff accounts only, next to the
    /// error log; the labels are fixed English like the error log pages.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    class LogPage : SelectDataListViewActivity
    {
        public LogPage() : base(false)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.Title = "Log";

            // Read once on create, like the error log.
            var dataList = DbController.GetLogList();
            dataListView.SetAdapter(new LogAdapter(dataList));
            if (dataList.Count == 0)
            {
                ShowNoData();
            }
        }
    }

    /// <summary>
    /// One row per log entry: the time as the title and the logged text below it.
    /// </summary>
    class LogAdapter : RecyclerView.Adapter
    {
        readonly List<LoggingEntity> dataList;

        public LogAdapter(List<LoggingEntity> dataList)
        {
            this.dataList = dataList;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var vMain = new LinearLayout(parent.Context);
            vMain.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            vMain.Orientation = Orientation.Vertical;
            vMain.SetPadding(Tools.ConvertDpToPixel(20), Tools.ConvertDpToPixel(15), Tools.ConvertDpToPixel(20), Tools.ConvertDpToPixel(15));
            vMain.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            var title_tv = new TextView(parent.Context);
            title_tv.SetTextSize(ComplexUnitType.Dip, 16);
            title_tv.SetTextColor(Color.Black);
            vMain.AddView(title_tv);

            var subTitle_tv = new TextView(parent.Context);
            subTitle_tv.SetTextColor(Colour.C_888888.AndroidColor);
            vMain.AddView(subTitle_tv);

            return new TwoLineViewHolder(vMain) { Title = title_tv, SubTitle = subTitle_tv };
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = holder as TwoLineViewHolder;
            var src = dataList[position];
            item.Title.Text = Lang.Time(src.SystemTime);
            item.SubTitle.Text = src.Log;
        }

        public override int ItemCount => dataList?.Count ?? 0;
    }
}
