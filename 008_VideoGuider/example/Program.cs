using System;
using System.Threading;
using VideoGuider;

namespace VideoGuiderExample
{
    /// <summary>
    /// 示例：按命令行给出的编号（如 2 3 4 5）依次排队 Task1..Task6，由 TaskManger 逐个执行，
    /// 每个任务的结果到达时打印，全部报告后结束。
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            TaskManger manager = new TaskManger();
            CountdownEvent done = new CountdownEvent(args.Length);
            foreach (string number in args)
            {
                IBHTask task = (IBHTask)Activator.CreateInstance(typeof(TaskManger).Assembly.GetType("VideoGuider.Task" + number, true));
                task.ReceivedInfo += (sender, e) =>
                {
                    Console.WriteLine("Task" + number + ": " + e.Content);
                    done.Signal();
                };
                manager.AddTask(task);
            }
            manager.Start();
            done.Wait();
        }
    }
}
