/*
 * Builds a project list in parallel. BuildProjects copies the list, and FindAJobForFreeWorkers
 * hands each idle, unlocked worker a project whose direct references are already rebuilt, then
 * starts it. Each completion marks its project rebuilt, drops it from the copy and schedules
 * again, so the copy shrinks to the projects that were never built. Once no remaining project can
 * be compiled and no worker is busy, IsAllAssembliesWereRebuilt passes that remainder to
 * ApplicationWorkflow.FinalizingApplication.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using SourceBuilderTool.BaseClasses;


namespace SourceBuilderTool
{
    /// <summary>
    /// Runs project builds on a pool of WorkerProcessCount BackgroundWorkers. Scheduling is driven
    /// from RunWorkerCompleted.
    /// </summary>
    class BackgroundBuilder
    {
        List<ProjectBackgroundWorker> workers;
        IList<Project> projects;
        /// <summary>
        /// Running number printed before each started project. It starts at 1 and goes up once per
        /// assignment, not once per completion.
        /// </summary>
        int counter = 1;

        public void BuildProjects(IList<Project> loadedProjects)
        {
            Logger.Instance.MaxProgressValue = loadedProjects.Count;
            Logger.Instance.ProgressValue = 0;
            InitializeProjectBackgroundWorker();
            // A private copy, so removing finished projects never shrinks the caller's
            // LoadedProjects list.
            projects = new List<Project>();
            foreach (var p in loadedProjects) { projects.Add(p); }

            // As after each completion: with nothing that can be built, the build is finished at
            // once.
            if (!IsAllAssembliesWereRebuilt()) FindAJobForFreeWorkers();

            // Nothing else keeps the process alive in command-prompt mode. FinalizingApplication
            // ends it once the last worker completes.
            if (ApplicationSettings.Instance.CommandPromptMode) {
                // This loop has no exit of its own. It only pumps messages so that worker events
                // can run.
                while (true) {
                    Application.DoEvents();
                    // The pause keeps the polling loop from spinning at full load between message
                    // pumps.
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first claims projects for idle, unlocked workers and sets
        /// Building on each one, so CheckForProjectToRebuild cannot hand the same project to two
        /// workers. The second pass starts every idle worker that holds a project, and the IsBusy
        /// check keeps RunWorkerAsync from being called on a running worker.
        /// </summary>
        void FindAJobForFreeWorkers()
        {
           
            foreach (var worker in workers) {
                if (!worker.IsBusy && !worker.Locked) {
                    Project projectToWork = CheckForProjectToRebuild();
                    if (projectToWork != null) {
                        // Locked is cleared only in worker_RunWorkerCompleted, so only a worker
                        // that gets a project is claimed.
                        worker.Locked = true;
                        worker.Project = projectToWork;
                        projectToWork.Building = true;
                        Logger.Instance.AddText(counter++.ToString(CultureInfo.InvariantCulture) + " Building : " + projectToWork.AssemblyName + " " + projectToWork.TargetFrameworkIdentifier, TextItemStatus.Info);
                    }
                }
            }
            foreach (var worker in workers) {
                if (!worker.IsBusy && worker.Project != null)
                    worker.RunWorkerAsync(worker.Project.AssemblyName);
            }
        }

        /// <summary>
        /// Scans from the last index toward the first and returns the first project that can be
        /// compiled, is not rebuilt, is not being built and has all direct references rebuilt. It
        /// returns null when nothing is ready, for example while every remaining project waits on
        /// one that is still building.
        /// </summary>
        Project CheckForProjectToRebuild()
        {
            for (int i = projects.Count - 1; i >= 0; i--)
            {
                Project project = projects[i];
                if (project.IsProjectCouldBeCompiled && !project.IsRebuilt && project.IsAllPredecessorsAlreadyReBuilt() && !project.Building)
                    return project;
            }
            
            return null;
        }

        /// <summary>
        /// Returns false as soon as one remaining project can still be compiled. Otherwise it
        /// returns true and finalizes only if no worker is busy. A project that cannot be compiled,
        /// such as one with a missing reference, stays in projects and is reported from there as
        /// not built.
        /// </summary>
        bool IsAllAssembliesWereRebuilt() {
            for (int i = 0; i < projects.Count; i++)
            {
                if (!projects[i].IsRebuilt && projects[i].IsProjectCouldBeCompiled)
                {
                    return false;
                }
            }
            if (this.AllWorkersAreFree()) ApplicationWorkflow.Instance.FinalizingApplication(projects);

            return true;
        }

        private bool AllWorkersAreFree() {
            foreach (var worker in workers)
            {
                if (worker.IsBusy) return false;
            }

            return true;
        }

        /// <summary>
        /// Workers are created once per BuildProjects call and reused for every later project. All
        /// three handlers are attached here.
        /// </summary>
        void InitializeProjectBackgroundWorker()
        {
            workers = new List<ProjectBackgroundWorker>();
            // Up to WorkerProcessCount projects build in parallel.
            for (int i = 0; i < ApplicationSettings.Instance.WorkerProcessCount; i++)
            {
                ProjectBackgroundWorker worker = new ProjectBackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.Locked = false;

                workers.Add(worker);
                worker.DoWork += worker_DoWork;
                worker.ProgressChanged += worker_ProgressChanged;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            }
        }

        /// <summary>
        /// IsRebuilt is set and the project removed before the next scheduling pass. This lets its
        /// dependants become ready and keeps it out of the not-built remainder. Clearing Locked
        /// lets the worker be claimed again.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProjectBackgroundWorker worker = sender as ProjectBackgroundWorker;
            worker.Locked = false;
            worker.Project.Building = false;
            worker.Project.IsRebuilt = true;
            projects.Remove(worker.Project);
            worker.Project = null;

            // ProgressValue counts finished builds whatever their outcome, against
            // MaxProgressValue, which is the full project count. Successes are counted separately
            // in worker_DoWork.
            Logger.Instance.ProgressValue = Logger.Instance.ProgressValue + 1;
            if (!IsAllAssembliesWereRebuilt()) FindAJobForFreeWorkers();
        }

        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ReportProgress carries the TextItemStatus value in the percentage slot and the
            // message in UserState, and this cast turns the number back into the status.
            Logger.Instance.AddText(e.UserState.ToString(), ((TextItemStatus) e.ProgressPercentage));
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ProjectBackgroundWorker projectBackgroundWorker = sender as ProjectBackgroundWorker;
            Project project = projectBackgroundWorker.Project;
            
            // The returned status decides whether the success count goes up, and its text is
            // logged only when it is not empty.
            TextItem textItem = ProjectsBuilder.BuildProject(project);

            // This runs on the worker's own thread: the lock keeps two workers that finish
            // together from losing one of their increments.
            if (textItem.Status == TextItemStatus.Success)
                lock (Logger.Instance)
                    Logger.Instance.SuccessfullyBuildProjectCount++;

            if (!string.IsNullOrEmpty(textItem.Text))
                projectBackgroundWorker.ReportProgress((int)textItem.Status, textItem.Text);
            // GAC registration is skipped for WinRT projects, for WinExe outputs, and when no
            // built assembly path was recorded.
            if (project.Category != ProjectCategory.WinRT && !string.Equals(project.ProjectOutputType,"WinExe")) {
                if (project.AssemblyFullPathAfterBuild != null) {
                    projectBackgroundWorker.ReportProgress((int)TextItemStatus.Info, "Registering assembly in GAC: " + project.AssemblyName);
                    if (ProjectsBuilder.RegisterInGAC(project.AssemblyFullPathAfterBuild)) {
                        projectBackgroundWorker.ReportProgress((int)TextItemStatus.Success, project.AssemblyName + " has been registered in GAC successfuly");
                    }
                    else {
                        projectBackgroundWorker.ReportProgress((int)TextItemStatus.Error, project.AssemblyName + " is not registered in GAC");
                    }
                }
            }
        }
    }
}
