// Does Android's part in a start, and no more: launches the app's MainActivity, brings up its game view
// (the frame buffer, then the load) on a display the host sets, renders frames, then pauses and stops the
// activity when it finishes or after a short while.
using System;
using System.Threading;
using Android.App;
using Android.Content;
using DORRATRO.Android;
using OpenTK.Platform.Android;

namespace Start
{
    public static class Program
    {
        public static void Main()
        {
            var device = new Context();
            device.Resources.DisplayMetrics.WidthPixels = 1080;
            device.Resources.DisplayMetrics.HeightPixels = 1920;
            device.Resources.DisplayMetrics.Xdpi = 440;
            device.Resources.DisplayMetrics.Ydpi = 440;

            Console.WriteLine("host: launching MainActivity of " + device.PackageName);
            device.StartActivity(new Intent(device, typeof(MainActivity)));
            Activity activity = MainActivity.Instance;
            var view = (AndroidGameView)activity.ContentView;

            Console.WriteLine("host: surface created");
            view.CreateFrameBuffer();
            view.OnLoad(EventArgs.Empty);

            int frames = 0;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                view.RenderFrame();
                frames++;
                Thread.Sleep(16);
            }
            while (!activity.IsFinishing && clock.ElapsedMilliseconds < 3000);

            Console.WriteLine("host: {0} frames rendered; the activity {1}", frames,
                activity.IsFinishing ? "finished itself (the art in assets/ur_main.png is not the original)" : "ran until the host stopped it");
            activity.OnPause();
            activity.OnStop();
            Console.WriteLine("host: MainActivity paused and stopped");
        }
    }
}
