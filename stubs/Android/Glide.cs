// Stand-in for the Glide image loader (Bumptech.Glide.*): a request keeps what it loads and where; a bitmap or a local file is put straight into the view.
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Bumptech.Glide
{
    using Bumptech.Glide.Request;

    public class Glide : Java.Lang.Object
    {
        public static RequestManager With(Context context)
        {
            return new RequestManager();
        }

        public static RequestManager With(View view)
        {
            return new RequestManager();
        }
    }

    public class RequestManager : Java.Lang.Object
    {
        internal RequestManager()
        {
        }

        public RequestBuilder Load(Bitmap bitmap)
        {
            return new RequestBuilder(bitmap);
        }

        public RequestBuilder Load(string url)
        {
            return new RequestBuilder(url);
        }
    }

    public class RequestBuilder : Java.Lang.Object
    {
        internal RequestBuilder(object model)
        {
            Model = model;
        }

        public object Model { get; }
        public BaseRequestOptions Options { get; private set; }
        public IRequestListener RequestListener { get; private set; }
        public ImageView Target { get; private set; }

        public RequestBuilder Apply(BaseRequestOptions options)
        {
            Options = options;
            return this;
        }

        public RequestBuilder Listener(IRequestListener listener)
        {
            RequestListener = listener;
            return this;
        }

        /// <summary>
        /// Runs at once and only shows a Bitmap or an existing local file; any other string, such
        /// as a web URL, leaves the view unchanged. The options and listener are kept but never
        /// applied or called, while Glide loads off the UI thread and reports to the listener.
        /// </summary>
        public void Into(ImageView view)
        {
            Target = view;
            if (view != null && Model is Bitmap bitmap)
                view.SetImageBitmap(bitmap);
            else if (view != null && Model is string path && System.IO.File.Exists(path))
                view.SetImageBitmap(BitmapFactory.DecodeFile(path));
        }
    }
}

namespace Bumptech.Glide.Load
{
    public class DataSource : Java.Lang.Object
    {
        DataSource()
        {
        }

        public static DataSource Local { get; } = new DataSource();
        public static DataSource Remote { get; } = new DataSource();
        public static DataSource MemoryCache { get; } = new DataSource();
    }
}

namespace Bumptech.Glide.Load.Engine
{
    public class GlideException : Java.Lang.Exception
    {
        public GlideException(string message) : base(message)
        {
        }
    }
}

namespace Bumptech.Glide.Request
{
    using Bumptech.Glide.Load;
    using Bumptech.Glide.Load.Engine;
    using Bumptech.Glide.Request.Target;

    public interface IRequestListener
    {
        bool OnLoadFailed(GlideException e, Java.Lang.Object model, ITarget target, bool isFirstResource);
        bool OnResourceReady(Java.Lang.Object resource, Java.Lang.Object model, ITarget target, DataSource dataSource, bool isFirstResource);
    }

    public abstract class BaseRequestOptions : Java.Lang.Object
    {
    }

    public class RequestOptions : BaseRequestOptions
    {
        public bool CenterInsideSet { get; private set; }

        public RequestOptions CenterInside()
        {
            CenterInsideSet = true;
            return this;
        }
    }
}

namespace Bumptech.Glide.Request.Target
{
    using Bumptech.Glide.Request.Transition;

    public interface ITarget
    {
        void OnResourceReady(Java.Lang.Object resource, ITransition transition);
    }
}

namespace Bumptech.Glide.Request.Transition
{
    public interface ITransition
    {
    }

    public class NoTransition : Java.Lang.Object, ITransition
    {
        public NoTransition()
        {
        }
    }
}
