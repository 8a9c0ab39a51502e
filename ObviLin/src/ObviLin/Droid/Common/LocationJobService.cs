/*
 * Runs as a scheduled job whose only work is to start LocationService. From Android 8.0 on it
 * starts it as a foreground service, and before that as a plain started service. When the system
 * stops the job, it broadcasts the PTools restart action and stops the service. The intent is kept
 * in a static field so OnStopJob stops the same service that OnStartJob started.
 */
using Android.App.Job;
using Android.Content;
using Android.OS;

using SharedCode.Controller;

namespace ObviLin.Droid.Common
{
	[Android.App.Service(Permission = "android.permission.BIND_JOB_SERVICE")]
	public class LocationJobService : JobService
	{
		private static LocationJobService instance;
		private static JobParameters jobParameters = null;
		private static Intent serviceIntent = null;
		public static bool IsWorking = false;

		public override bool OnStartJob(JobParameters jobParameters)
		{
			DbController.AddLog("LocationJobService OnStartJob");
			instance = this;
			LocationJobService.jobParameters = jobParameters;
			if (serviceIntent == null) serviceIntent = new Intent(this, typeof(LocationService));
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				StartForegroundService(serviceIntent);
			}
			else
			{
				StartService(serviceIntent);
			}
			DbController.AddLog("LocationJobService OnStartJob DONE");
			// Returning false tells the scheduler the job's work is finished, while the started
			// service keeps running on its own.
			return false;
		}

		public override bool OnStopJob(JobParameters jobParameters)
		{
			DbController.AddLog("LocationJobService OnStopJob");

			Intent broadcastIntent = new Intent(PTools.RESTART_INTENT);
			SendBroadcast(broadcastIntent);
			if (serviceIntent != null)
			{
				DbController.AddLog("LocationJobService OnStopJob StopService");
				StopService(serviceIntent);
				serviceIntent = null;
			}

			DbController.AddLog("LocationJobService OnStopJob DONE");
			// Returning true asks the scheduler to reschedule the job.
			return true;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
		}

		/// <summary>
		/// Asks the job scheduler to run this job, which starts the location service. Scheduling
		/// it again replaces the job, so callers need not check whether it already runs.
		/// </summary>
		public static void Schedule(Context context)
		{
			var scheduler = (JobScheduler)context.GetSystemService(Context.JobSchedulerService);
			// PTools.NOTIFICATION_ID doubles as the job id, so every call targets the same job.
			var job = new JobInfo.Builder(PTools.NOTIFICATION_ID, new ComponentName(context, Java.Lang.Class.FromType(typeof(LocationJobService)))).Build();
			scheduler.Schedule(job);
		}
	}
}
