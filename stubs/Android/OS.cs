// Stand-in for Mono.Android's Android.OS: bundles, AsyncTask, the build version and external storage.
namespace Android.OS
{
    public class Bundle
    {
    }

    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        protected virtual void OnPreExecute()
        {
        }

        protected abstract TResult RunInBackground(params TParams[] @params);

        protected virtual void OnPostExecute(TResult result)
        {
        }

        // The device runs the task in order on the caller's thread.
        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            OnPreExecute();
            OnPostExecute(RunInBackground(@params));
            return this;
        }
    }

    public static class Build
    {
        public static class VERSION
        {
            public static int SdkInt => 28;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Device.ExternalStorage);
    }
}
