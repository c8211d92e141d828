// Stand-in for SharePoint's timer jobs and the timer service that runs them. A job saved with
// Update() joins the farm's job list; a one-time job runs its Execute as soon as it is due (at
// Update() when its time has come, otherwise on the next look at a job list after its time) and
// then leaves the list. Jobs live in memory for the process. A job that throws is logged to
// standard error and leaves the list, as a failed one-time job does.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public enum SPJobLockType
    {
        None,
        ContentDatabase,
        Job
    }

    public enum SPRunningJobStatus
    {
        Initialized,
        Running,
        Succeeded,
        Failed,
        Aborted,
        Paused
    }

    public partial class SPSchedule
    {
        /// <summary>Whether the job is due at the given time.</summary>
        internal virtual bool IsDue(DateTime now) { return true; }
    }

    public partial class SPOneTimeSchedule : SPSchedule
    {
        public SPOneTimeSchedule() { Time = DateTime.Now; }

        public SPOneTimeSchedule(DateTime time) { Time = time; }

        public DateTime Time { get; set; }

        internal override bool IsDue(DateTime now) { return Time <= now; }
    }

    public partial class SPJobDefinition : SPPersistedObject
    {
        private string title;

        public SPJobDefinition() { }

        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            Service = service;
            Server = server;
            LockType = lockType;
        }

        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            WebApplication = webApplication;
            Server = server;
            LockType = lockType;
        }

        public string Title { get { return title ?? Name; } set { title = value; } }

        public SPService Service { get; private set; }

        public SPWebApplication WebApplication { get; private set; }

        public SPServer Server { get; private set; }

        public SPJobLockType LockType { get; private set; }

        public SPSchedule Schedule { get; set; }

        public DateTime LastRunTime { get; private set; }

        public virtual void Execute(Guid targetInstanceId) { }

        /// <summary>Schedules the job (replacing the same job saved before) and runs the farm's due jobs.</summary>
        public override void Update()
        {
            SPFarm farm = FarmData.Farm;
            farm.Jobs.Remove(this);
            farm.Jobs.Add(this);
            SPTimerService.RunDueJobs(farm);
        }

        public override void Delete()
        {
            FarmData.Farm.Jobs.Remove(this);
        }

        /// <summary>Runs the job once: Execute, then it leaves the list.</summary>
        internal void Run()
        {
            FarmData.Farm.Jobs.Remove(this);
            LastRunTime = DateTime.Now;
            try
            {
                Execute(WebApplication != null ? WebApplication.Id : Guid.Empty);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Timer job " + Title + " failed: " + ex);
            }
        }
    }

    public partial class SPTimerService
    {
        private static bool running;

        /// <summary>The timer service's pass: runs every job whose schedule is due, oldest first.</summary>
        internal static void RunDueJobs(SPFarm farm)
        {
            if (running) return;
            running = true;
            try
            {
                SPJobDefinition due;
                while ((due = farm.Jobs.FirstOrDefault(j => j.Schedule != null && j.Schedule.IsDue(DateTime.Now))) != null)
                {
                    due.Run();
                }
            }
            finally
            {
                running = false;
            }
        }
    }

    /// <summary>A snapshot of the farm's jobs that pass a filter, so jobs can be deleted while enumerating.</summary>
    public partial class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly List<SPJobDefinition> jobs;

        internal SPJobDefinitionCollection(SPFarm farm, Func<SPJobDefinition, bool> filter)
        {
            SPTimerService.RunDueJobs(farm);
            jobs = farm.Jobs.Where(filter).ToList();
        }

        public int Count { get { return jobs.Count; } }

        public SPJobDefinition this[string name] { get { return jobs.FirstOrDefault(j => j.Name == name); } }

        public IEnumerator<SPJobDefinition> GetEnumerator() { return jobs.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
