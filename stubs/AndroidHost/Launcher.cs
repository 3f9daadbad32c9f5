// Plays Android's part in starting the app: it finds the activity marked MainLauncher among the
// assemblies beside it, creates it on the main thread and keeps the app running until Enter.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;

namespace AndroidHost
{
    public static class Launcher
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            var dir = Path.GetDirectoryName(typeof(Launcher).Assembly.Location);
            var activity = Directory.GetFiles(dir, "*.dll").SelectMany(TypesOf).FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (activity == null)
            {
                Console.Error.WriteLine("No activity marked MainLauncher in " + dir);
                return 1;
            }
            Start(activity);
            Console.WriteLine("[host] " + activity.FullName + " started; press Enter to close the app.");
            Console.ReadLine();
            return 0;
        }

        static Type[] TypesOf(string file)
        {
            try
            {
                return Assembly.LoadFrom(file).GetTypes();
            }
            catch (Exception)
            {
                return new Type[0];
            }
        }

        /// <summary>Creates the activity on the main thread and runs its OnCreate.</summary>
        public static Activity Start(Type activityType)
        {
            MainThread.Start();
            return MainThread.Invoke(() =>
            {
                var activity = (Activity)Activator.CreateInstance(activityType);
                activity.Create(null);
                return activity;
            });
        }
    }
}
