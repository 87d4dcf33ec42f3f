/*
 * Repairs camera drivers on a background thread: after a one-second pause, on Windows major
 * version 6 only, it lists camera devices through SPHCam into an unmanaged buffer, rescans
 * hardware with the devcon.exe from an OS-specific folder, then queries PnP entities with the
 * fixed description in the query. For each entity whose Name equals a listed device name and whose
 * Status is not OK, it stops and disables the OneKeyStart service and runs devcon to update that
 * device with the usbvideo.inf beside devcon. The result goes out through ReceivedInfo as Error,
 * Exception, Seccess or Normal, raised on the worker thread, so UI handlers must dispatch to their
 * own thread.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Diagnostics;
using LessonPreparation.Model;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.IO.Ports;
using System.Threading;
using System.IO;
using System.Windows;
using System.ServiceProcess;
using System.Windows.Controls;

namespace VideoGuider
{
    public class Task1 : IBHTask
    {
        public event EventHandler<ResultEventArgs> ReceivedInfo;

        /// <summary>
        /// Copies the event to a local first, so a handler removed between the null check and the
        /// call cannot cause a null reference; with no subscribers the result is dropped.
        /// </summary>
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
            Thread thread;
            try
            {
                // The work runs on a background thread, so the catch around it only covers thread
                // creation; inside the thread each tool launch catches its own failure and reports
                // "Exception".
                thread = new Thread(() =>
                   {
                       // IStart itself returns at once; the work starts one second later.
                       Thread.Sleep(1000);
                       // Any other major version skips the block and reports Error.
                       if (Environment.OSVersion.Version.Major == 6) //Win7 || Win10
                       {
                           IntPtr pSPHCamDeviceList;
                           UInt16 u16DevNum;
                           SPHCam.T_SPHCamDeviceData _oSPHCamDeviceData = new SPHCam.T_SPHCamDeviceData();
                           // Room for 16 records of 1040 bytes each, 16640 bytes, matching the
                           // capacity passed below.
                           pSPHCamDeviceList = Marshal.AllocHGlobal(Marshal.SizeOf(_oSPHCamDeviceData) * 16);
                           Marshal.StructureToPtr(_oSPHCamDeviceData, pSPHCamDeviceList, true);
                           u16DevNum = SPHCam.MySPHCam_GetDeviceList(pSPHCamDeviceList, 16);
                           // Every return below frees the buffer first.
                           if (0 == u16DevNum)
                           {
                               Marshal.FreeHGlobal(pSPHCamDeviceList);
                               OnReceivedInfo("Error");
                               return;
                           }
                           SPHCam.T_SPHCamDeviceData _oSPHCamDevice;
                           int num = 0;
                           string deviceStr = string.Empty;
                           // Minor 1 picks a Win7 folder by OS bitness; every other minor of
                           // version 6 uses the Win10 folder.
                           if (Environment.OSVersion.Version.Minor == 1)// Win7系统
                           {
                               Boolean isWin64 = Environment.Is64BitOperatingSystem;
                               if (isWin64)
                               {
                                   deviceStr = "Win7_64\\";
                               }
                               else
                               {
                                   deviceStr = "Win7_32\\";
                               }
                           }
                           else// Win10
                           {
                               deviceStr = "Win10\\";
                           }
                           ProcessStartInfo startInfo1 = new ProcessStartInfo();
                           startInfo1.Arguments = @"rescan";//参数(List 或者 rescan)
                           startInfo1.CreateNoWindow = true;
                           startInfo1.Verb = "runas";//管理员权限启动（不会启动命令行）
                           startInfo1.WindowStyle = ProcessWindowStyle.Hidden;
                           string currDirectory = AppDomain.CurrentDomain.BaseDirectory;
                           // BaseDirectory ends in a backslash, so cutting at the last one drops
                           // it: C:\App\ becomes C:\App and the tool path becomes
                           // C:\App\Win10\devcon.exe.
                           currDirectory = currDirectory.Substring(0, currDirectory.LastIndexOf(@"\"));
                           currDirectory = currDirectory + @"\" + deviceStr + "devcon.exe";
                           // The fallback under the working directory is not checked, so if devcon
                           // is missing there too, Process.Start throws and the run reports
                           // Exception.
                           if (!File.Exists(currDirectory))
                           {
                               currDirectory = Environment.CurrentDirectory + @"\" + deviceStr + "devcon.exe";
                           }
                           startInfo1.FileName = currDirectory;//命令行工具（ 带绝对路径目录 ）
                           try
                           {
                               // Waits for the rescan to finish before any device state is read.
                               using (Process rescan = Process.Start(startInfo1)) { rescan.WaitForExit(); }
                           }
                           catch (Exception)
                           {
                               Marshal.FreeHGlobal(pSPHCamDeviceList);
                               OnReceivedInfo("Exception");
                               return;
                           }
                           for (int i = 0; i < u16DevNum; i++)
                           {
                               // Records sit back to back, so record i starts at i * 1040 bytes,
                               // for example 2080 for the third device.
                               _oSPHCamDevice = (SPHCam.T_SPHCamDeviceData)Marshal.PtrToStructure(pSPHCamDeviceList + Marshal.SizeOf(_oSPHCamDeviceData) * i, typeof(SPHCam.T_SPHCamDeviceData));
                               ManagementObjectCollection managementObjectCollection;
                               // The query runs again for each listed device, so if two listed
                               // devices share a name, the same entity is handled and counted once
                               // per device.
                               using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_PnPEntity WHERE Description='USB 视频设备'"))
                               {
                                   managementObjectCollection = searcher.Get();
                               }
                               if (managementObjectCollection != null)
                               {
                                   foreach (ManagementObject obj in managementObjectCollection)
                                   {
                                       // A name match under string.Compare, which is
                                       // case-sensitive, plus any Status other than OK triggers
                                       // the repair.
                                       if (string.Compare(obj["Name"].ToString(), _oSPHCamDevice.m_u8DeviceName) == 0 && obj["Status"].ToString() != "OK")
                                       {
                                           ProcessStartInfo startInfo0 = new ProcessStartInfo();
                                           // Stops OneKeyStart for this session before it is
                                           // disabled below.
                                           startInfo0.Arguments = @"stop OneKeyStart";
                                           startInfo0.CreateNoWindow = true;
                                           startInfo0.Verb = "runas";
                                           startInfo0.WindowStyle = ProcessWindowStyle.Hidden;
                                           startInfo0.FileName = "sc.exe";
                                           try
                                           {
                                               using (Process sc = Process.Start(startInfo0)) { sc.WaitForExit(); }
                                           }
                                           catch (Exception)
                                           {
                                               Marshal.FreeHGlobal(pSPHCamDeviceList);
                                               OnReceivedInfo("Exception");
                                               return;
                                           }
                                           //禁止开机启动
                                           ProcessStartInfo startInfo2 = new ProcessStartInfo();
                                           // sc.exe expects the space after start=, so the
                                           // argument must be written exactly this way.
                                           startInfo2.Arguments = @"config OneKeyStart start= disabled";
                                           startInfo2.CreateNoWindow = true;
                                           startInfo2.Verb = "runas";
                                           startInfo2.WindowStyle = ProcessWindowStyle.Hidden;
                                           startInfo2.FileName = "sc.exe";
                                           try
                                           {
                                               using (Process sc = Process.Start(startInfo2)) { sc.WaitForExit(); }
                                           }
                                           catch (Exception)
                                           {
                                               Marshal.FreeHGlobal(pSPHCamDeviceList);
                                               OnReceivedInfo("Exception");
                                               return;
                                           }
                                           // Only the first hardware ID is used, with any quotes
                                           // stripped so it can be wrapped in quotes on the
                                           // command line.
                                           string[] id = (string[])obj["HardwareID"];
                                           ProcessStartInfo startInfo = new ProcessStartInfo();
                                           startInfo.Arguments = @"update """ + currDirectory.Substring(0, currDirectory.LastIndexOf(@"\") + 1) + "usbvideo.inf\" \"" + id[0].Replace("\"", "") + "\"";
                                           startInfo.CreateNoWindow = true;
                                           startInfo.Verb = "runas";
                                           startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                           // The devcon found above, with the inf beside it.
                                           startInfo.FileName = currDirectory;
                                           try
                                           {
                                               using (Process sc = Process.Start(startInfo)) { sc.WaitForExit(); }
                                           }
                                           catch (Exception)
                                           {
                                               Marshal.FreeHGlobal(pSPHCamDeviceList);
                                               OnReceivedInfo("Exception");
                                               return;
                                           }
                                           // Counts updated entities, not listed devices.
                                           num++;
                                       }
                                   }
                               }
                           }
                           // The buffer is freed on this path too, before the result is reported.
                           Marshal.FreeHGlobal(pSPHCamDeviceList);
                           // Seccess if at least one entity was updated, Normal if every listed
                           // device was already OK or had no matching entity.
                           if (num > 0)
                           {
                               OnReceivedInfo("Seccess");
                               return;
                           }
                           OnReceivedInfo("Normal");
                           return;
                       }
                       OnReceivedInfo("Error");
                   });
                thread.Start();
            }
            catch
            {
                OnReceivedInfo("Exception");
            }
        }
    }
}
