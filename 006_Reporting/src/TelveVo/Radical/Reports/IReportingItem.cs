/*
 * Defines the COM-visible contracts, with fixed GUIDs, between the host application and reporting.
 * IReportItem receives a report item's columns and rows, clears or reconfigures it, and publishes
 * it. IReporting creates, finds, launches and deletes items by name, starts reporting with the
 * host application and a window handle, and receives simulation start and reset events.
 */
using System.Runtime.InteropServices;
using vcCOM;

namespace TelveVo.Radical.Reports
{
    [ComVisible(true)]
    [Guid("7B24CC12-480A-4d4e-AE40-B1701C9E5E84")]
    public interface IReportItem
    {
        void ClearAll();
        void ClearData();
        void BeginConfig();
        void EndConfig();

        void AddColumn(string name, int type);
        void AddDataRow(object[] Data);
        void UpdateDataRow(int row_index, object[] Data);
        void UpdateDataColumn(int column_index, object[] Data);
        void Publish(string type, string uri);
    }

    [ComVisible(true)]
    [Guid("64A3C9F1-417B-4a9a-9E81-402FD97134F6")]
    public interface IReporting
    {
        void CreateReportItem(string name, IvcPropertyList item, string type);
        void LaunchReportItem(string name);
        void DeleteReportItem(string name);
        IReportItem GetReportItem(string name);
        void StartReporting(IvcApplication2 app, System.IntPtr hwnd);
        void SimulationStart(object[] start_time, object[] end_time);
        void SimulationReset();
        void LaunchReport(string uri);

        string SelectReportItem(string type, string messsage);
        object GetReportList();
    }
}
