/*
 * Holds the shared data types and small helpers that the program's threads use. Two notifier
 * classes raise an event with a preset payload whenever a string property changes. A helper runs
 * one command through a hidden cmd.exe, and a timer subclass carries an extra tag object. The rest
 * are plain structs that bundle each thread's device settings, trace selections and collected
 * data. Callers of the notifiers must set the payload field before setting the string, because the
 * setter sends whatever the payload holds at that moment.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections;
using static InverterEdgeV32netcore.MethodLibrary;
using System.Threading;
using System.Diagnostics;
using System.Timers;
using Opc.Ua;
using System.Net.Http.Headers;

namespace InverterEdgeV32netcore
{
    public partial class InverterEdgeV32
    {
        public partial class Program
        {
            public partial class ThreadStruct
            {
                public ThreadStruct()
                {

                }
            }

            /// <summary>
            /// Raises OnMyValueChanged when MyValue gets a string that differs from the stored one;
            /// the event argument is the r2Data field, not the new string.
            /// </summary>
            public class MyClass
            {
                // 声明一个委托，与事件完全兼容
                public delegate void MyValueChanged(DataToEvent aa);
                // 定义事件
                public event MyValueChanged OnMyValueChanged;

                // 上面定义的事件如何发送该如何生成哪就在这个地方给用户开一个口吧
                private void WhenMyValueChange(DataToEvent aa)
                {  //这里也可以根据外面i传进来的值什么的来进行不同的外部输出设置
                    // 判断事件是否为空(即外面有人订阅本事件，或者说本事件在外面有“演出”),因为如果外面没人订阅的话，你再输出事件没啥意义啊
                    if (OnMyValueChanged != null)
                    {
                        OnMyValueChanged(aa); // 用(),不要用{}
                    }
                }

                private string myValue;

                /// <summary>
                /// Payload handed to subscribers; assign it before setting MyValue, since the
                /// setter reads it at that moment.
                /// </summary>
                public DataToEvent r2Data;
                public string MyValue
                {
                    get
                    {
                        return myValue;
                    }
                    set
                    {
                        // String != compares content, so reassigning the same text raises nothing;
                        // myValue starts as null, so null to "A" raises, "A" to "A" does not, and
                        // "A" to null raises.
                        if (value != myValue) // 当值改变的时候我们就触发一个叫做MyValueChanged的事件，然后要用这个事件你需要干什么自己取节目单取 :D
                        {
                            WhenMyValueChange(r2Data);
                        }
                        // The new value is stored only after the event, so a handler that reads
                        // MyValue still sees the old string.
                        myValue = value;
                    }
                }
            }

            /// <summary>
            /// Same change-notifier pattern as MyClass, but the payload is the jagged
            /// ThreadParameterStruct array held in r2Data.
            /// </summary>
            public class FaultClass
            {
                // 声明一个委托，与事件完全兼容
                public delegate void MyValueChanged(ThreadParameterStruct[][] aa);
                // 定义事件
                public event MyValueChanged OnMyValueChanged;

                // 上面定义的事件如何发送该如何生成哪就在这个地方给用户开一个口吧
                private void WhenMyValueChange(ThreadParameterStruct[][] aa)
                {  //这里也可以根据外面i传进来的值什么的来进行不同的外部输出设置
                    // 判断事件是否为空(即外面有人订阅本事件，或者说本事件在外面有“演出”),因为如果外面没人订阅的话，你再输出事件没啥意义啊
                    if (OnMyValueChanged != null)
                    {
                        OnMyValueChanged(aa); // 用(),不要用{}
                    }
                }

                private string myValue;

                public ThreadParameterStruct[][] r2Data;
                public string MyValue
                {
                    get
                    {
                        return myValue;
                    }
                    set
                    {
                        if (value != myValue) // 当值改变的时候我们就触发一个叫做MyValueChanged的事件，然后要用这个事件你需要干什么自己取节目单取 :D
                        {
                            // Handlers receive the array reference itself, so element changes they
                            // make are visible through r2Data afterwards.
                            WhenMyValueChange(r2Data);
                        }
                        myValue = value;
                    }
                }
            }

            public class Cmd //定义一个执行CMD的函数的类
            {
                /// <summary>
                /// Starts cmd.exe with no window in workingDirectory, sends the command and then
                /// exit on standard input, and blocks until standard output ends; the output is
                /// read and discarded, and nothing is returned to the caller.
                /// </summary>
                public static void StartCmd(string workingDirectory, string command)
                {
                    //开启Cmd进程
                    Process process = new Process()
                    {
                        StartInfo =
                        {
                            FileName = "cmd.exe",
                            //重定向当前进程的工作目录。如果未指定此属性的值，则默认为当前进程的值。WorkingDirectory属性没有验证，并且如果没有立即指示路径的信息， UNC指定了目录的路径或内容，以及SD API如果调用用于初始化进程执行的方法GetFileAttributesEx，则可能会发生异常。
                            WorkingDirectory = workingDirectory,
                            //获取一个值，该值指示是否直接使用操作系统Shell来启动进程。
                            UseShellExecute = false,
                            //获取一个值，该值指示传递给进程的输入是否应该从流中读取。
                            RedirectStandardInput = true,
                            //获取一个值，该值指示传递给进程的输出是否应该从流中读取。
                            RedirectStandardOutput = true,
                            //获取一个值，该值指示传递给进程的错误输出是否应该从流中读取。
                            RedirectStandardError = true,
                            //获取或设置一个值，该值指示是否在新窗口中启动该进程。
                            CreateNoWindow = true
                        }
                    };

                    process.Start();
                    // Reads standard error asynchronously so a full error pipe cannot stall the
                    // child while this thread waits on standard output; no handler is attached, so
                    // those lines are dropped.
                    process.BeginErrorReadLine();
                    process.StandardInput.WriteLine(command);//向StandardInput写入内容
                    // Without exit the shell keeps waiting for input, standard output never ends,
                    // and ReadToEnd below would block forever.
                    process.StandardInput.WriteLine("exit");
                    process.StandardOutput.ReadToEnd();

                    // Reached only after standard output has ended; Close releases the process
                    // resources.
                    process.Close();
                }
            }

            /// <summary>
            /// Event payload for MyClass: a list of rows, a vector type string and an r2status
            /// string.
            /// </summary>
            public struct DataToEvent
            {
                public ArrayList DataToSQL;
                public string VectorType;
                public string r2status;
            }

        }
        public class MyTimer : System.Timers.Timer
        {
            /*Timer，一个很简单的封装。*/
            public MyTimer(double interval) : base(interval) { }
            /// <summary>
            /// An Elapsed handler can cast its sender back to MyTimer and read this object.
            /// </summary>
            public object Tag { get; set; }//设置或获取计时器实例存储的其他信息
        }

        /// <summary>
        /// Per-thread bundle of client, parameter list, insert data, identity strings and trace
        /// selections; as a struct it is copied on assignment, so edits to a copy do not reach the
        /// original, though its array and ArrayList fields still point to shared objects.
        /// </summary>
        public struct ThreadParameterStruct
        {
            public S7Struct Client;
            public ParameterStruct[] parameters;
            public SQLData insertdata;
            public string DeviceName;
            public string VectorName;
            public string VectorType;
            public string P505;
            public string[] P2000;
            public string r2;
            public string DCVoltage;
            public string[] TraceVectorType;
            public int[] TraceInverterNO;
            public int[] TraceNO;
            public string[] Trace2VectorType;
            public int[] Trace2InverterNO;
            public int[] Trace2NO;
            public int actualtracenumber;
            public int actualtrace2number;
            public int ThreadNumber;
            public string HostIP;
            public string SNnumber;
            public string r7843SNnumber;
            public string CUOperateTime;
            public TraceStruct trace1;
            public TraceStruct trace2;
            public bool traceon;
            public bool dataon;
            public bool NoSimotion;
            public ArrayList invaidNO;
            public ArrayList OfflineNO;
            public bool NoAxis;
        }
        /// <summary>
        /// Pairs the jagged per-thread arrays with separate hour, minute and second values.
        /// </summary>
        public struct ThreadAuxSet
        {
            public ThreadParameterStruct[][] DataToAux;
            public int hour;
            public int minute;
            public int second;
        }

    }
}
