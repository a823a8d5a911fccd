/*
 * Exposes a COM-visible class, registered as a local server through COMHelper when regasm runs,
 * whose getModel passes a file, a host application object and settings to a ReaderCT reader and
 * returns that reader's string. GetProcessThreadID reports the ids of the process and thread
 * running the call.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using CoreWrapper;
using vcCOM;

namespace CoreTechReader
{
    /// <summary>
    /// CoreTechObject 的摘要说明。
    /// </summary>
    [Guid(CoreTechObject.ClassId), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class CoreTechObject:ReferenceCountedObject, ICoreTechObject
    {

        /// <summary>
        /// Class GUID, also matched against the requested id in the class factory's CreateInstance.
        /// </summary>
        internal const string ClassId = "82087F51-651D-4fd5-B767-57F6E75D226B";
        internal const string InterfaceId = "BC0D6FA1-8412-4d2f-9C11-7B2EE6FDC344";

        #region COM注册函数
        // 使用本地服务器，添加注册函数以注册项。
        [ComRegisterFunction, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static void Register(Type t)
        {
            try
            {
                // On failure the message goes to the console and the exception is rethrown, so
                // regasm sees registration fail.
                COMHelper.RegasmRegisterLocalServer(t);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw e;
            }
        }
        // 使用本地服务器，添加注销函数以删除项。
        [ComUnregisterFunction, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static void Unregister(Type t)
        {
            try
            {
                COMHelper.RegasmUnregisterLocalServer(t);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw e;
            }
        }
        #endregion

        #region 实现接口
        public string getModel(IvcApplication vcApp, string file, string schema, int collapsed, double tesselation)
        {
            // Makes culture-sensitive number parsing and formatting on this thread use en-US
            // rules; the setting remains on the thread after return.
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-Us");
            Thread.CurrentThread.CurrentCulture = ci;

            CoreReader.Classes.ReaderCT vc = new CoreReader.Classes.ReaderCT();
            // Substring drops the first 8 characters and the last one: a 20-character schema
            // passes characters 8 to 18. A schema shorter than 9 characters throws
            // ArgumentOutOfRangeException.
            string ret = vc.AskFile(file, vcApp, schema.Substring(8, schema.Length - 9), tesselation, collapsed);
            return ret;

        }
        
        //获取当前正在运行的进程Id和线程Id
        public void GetProcessThreadID(out uint processId, out uint threadId)
        {
            processId = NativeMethod.GetCurrentProcessId();
            threadId = NativeMethod.GetCurrentThreadId();
        }
        #endregion
    }
}
