using System;
using System.Windows;
using System.Windows.Controls;

using System.Threading;
using System.Windows.Threading;

namespace SharedLibrary {
    /// <summary>
    /// Runs on the worker thread started by ProgressWindow, so it must not touch WPF controls
    /// directly.
    /// </summary>
    public delegate void PerformTask();
    public delegate void UpdateUITask();

    public class TaskDefinition {
        public TaskDefinition(string name, PerformTask task) {
            this.name = name;
            this.task = task;
        }

        public string name {
            get;
            set;
        }

        public PerformTask task {
            get;
            set;
        }
    }

    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>

    public partial class ProgressWindow : Window {
        #region Properties



        public TaskDefinition[] tasks {
            get;
            set;
        }

        public TaskDefinition onFailure {
            get;
            set;
        }

        /// <summary>
        /// Set by the worker thread and read by the owner after ShowDialog returns; true only when
        /// every task ran without throwing.
        /// </summary>
        public Boolean success {
            get;
            set;
        }

        public Dispatcher workerDispatcher {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// -1 means no task started yet; a value equal to tasks.Length tells the UI loop to close
        /// the window.
        /// </summary>
        private int currentTask = -1;
        private Thread worker;
        /// <summary>
        /// Spin flag guarding currentTask: 0 is free, 1 is held; both threads take it with
        /// Interlocked.Exchange.
        /// </summary>
        int resourceLocked = 0;

        public ProgressWindow() {
            InitializeComponent();

            success = false;

            this.Loaded += new RoutedEventHandler(ProgressWindow_Loaded);
        }

        private void ProgressWindow_Loaded(object sender, RoutedEventArgs e) {
            progress.Minimum = 0.0d;
            // One progress step per task, so with 3 tasks the bar ends at 3 while the last one is
            // still running.
            progress.Maximum = tasks.Length;

            //Start the update loop
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new UpdateUITask(UpdateProgress));

            //Start the worker
            worker = new Thread(new ThreadStart(WorkerThreadEntry));
            worker.Start();
        }

        /// <summary>
        /// Polls currentTask on the UI thread and requeues itself at Background priority until the
        /// worker signals completion; if the flag is busy it just retries on the next pass.
        /// </summary>
        public void UpdateProgress() {//Update task no matter what, do not disturb the worker if possible
            if (Interlocked.Exchange(ref resourceLocked, 1) == 0) {
                int localTask = currentTask;
                Interlocked.Exchange(ref resourceLocked, 0);

                if (localTask >= 0 && localTask < tasks.Length) {
                    task.Content = tasks[localTask].name;
                    progress.Value = localTask;

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new UpdateUITask(UpdateProgress));
                } else if (localTask >= tasks.Length) {
                    // Closing here is the only way the dialog ends, so the worker must always
                    // leave currentTask at tasks.Length or the window stays open.
                    Close();
                } else {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new UpdateUITask(UpdateProgress));
                }
            } else {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new UpdateUITask(UpdateProgress));                
            }
        }

        public void WorkerThreadEntry() {
            try {
                // Runs one pass past the last task so currentTask reaches tasks.Length, which the
                // UI loop reads as done.
                for (int id = 0; id < tasks.Length + 1; ) {
                    //Try to set next task. If someone else is using resource spin a little.
                    if (Interlocked.Exchange(ref resourceLocked, 1) != 0) {
                        Thread.Sleep(0);
                        continue;
                    }

                    // Success is set before the UI loop can see the final index and close the
                    // window, so the owner never reads it too early.
                    if (id == tasks.Length) {
                        success = true;
                    }
                    currentTask = id;
                    Interlocked.Exchange(ref resourceLocked, 0);

                    if (id < tasks.Length) {
                        // Tasks run on this background thread; any exception jumps to the failure
                        // path and skips the remaining tasks.
                        tasks[id].task.Invoke();
                    }

                    ++id;
                }
            } catch (Exception) {
                //Fix stuff and prepare to close
                onFailure.task.Invoke();

                while (Interlocked.Exchange(ref resourceLocked, 1) != 0) {
                    Thread.Sleep(0);
                }//Set task >= tasks.Length to hide the progress window and return to main thread
                currentTask = tasks.Length;
                Interlocked.Exchange(ref resourceLocked, 0);

                success = false;
            }
        }
    }
}
