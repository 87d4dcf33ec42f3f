/*
 * Fulfils IBHTask with an empty IStart, so starting this task does no work and reports no result;
 * ReceivedInfo fires only if OnReceivedInfo is called from outside.
 */
using System;
using System.Net.NetworkInformation;
using System.Management;
using Microsoft.Win32;
using System.IO.Ports;
using System.Windows;
using System.ServiceProcess;

namespace VideoGuider
{
    public class Task6 : IBHTask
    {
        public event EventHandler<ResultEventArgs> ReceivedInfo;

        public void OnReceivedInfo(string content)
        {
            EventHandler<ResultEventArgs> handler = ReceivedInfo;

            if (handler != null)
            {
                ResultEventArgs args = new ResultEventArgs();

                args.Content = content;

                handler(this, args);
            }
        }

        public void IStart()
        {

        }
    }
}
