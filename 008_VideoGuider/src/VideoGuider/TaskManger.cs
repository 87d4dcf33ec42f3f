/*
 * Runs queued IBHTask objects one at a time on a background thread. Each task starts only after
 * the previous one has raised ReceivedInfo, which sets an AutoResetEvent the worker waits on.
 */
using System.Collections.Generic;
using System.Threading;

namespace VideoGuider
{
    public class TaskManger
    {
        /// <summary>
        /// Checked before each task. Stop clears it, so the remaining tasks are skipped but stay in
        /// the queue.
        /// </summary>
        private bool threadflag;
        private Queue<IBHTask> tasklist = new Queue<IBHTask>();
        private AutoResetEvent resetevent = new AutoResetEvent(false);

        public void AddTask(IBHTask task)
        {
            tasklist.Enqueue(task);
        }

        public void ClearTask()
        {
            if (tasklist.Count != 0)
            {
                tasklist.Clear();
            }
        }

        public void Start()
        {
            threadflag = true;
            Thread t = new Thread(new ThreadStart(() =>
            {
                // The count is taken once, so tasks added after Start are not run in this pass.
                int count = tasklist.Count;
                for (int i = 0; i < count; i++)
                {
                    if (threadflag)
                    {
                        IBHTask task = tasklist.Dequeue();
                        if (task != null)
                        {
                            // Removing first keeps a task that runs again from getting the handler
                            // twice.
                            task.ReceivedInfo -= Task_ReceivedInfo;
                            task.ReceivedInfo += Task_ReceivedInfo;
                            task.IStart();
                            // Blocks until the task reports its result; the auto-reset consumes
                            // one signal per task.
                            resetevent.WaitOne();
                        }
                    }
                }
            }));
            t.Start();
        }

        public void Stop()
        {
            threadflag = false;
        }

        private void Task_ReceivedInfo(object sender, ResultEventArgs e)
        {
            resetevent.Set();
        }
        
    }
}
