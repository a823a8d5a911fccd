/*
 * Declares what a report window must expose: its WPF window, its size and position, its
 * visibility, and notifications for clearing data, configuration, cell updates and publishing.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace Reporting
{
    [ComVisible(false)]
    public interface IBaseReportWindow
    {
        Window GetWindow();
        void SetSize(double width, double height, double left, double top);
        void SetVisibility(bool visible);

        void ReportDataClearAll();

        void ReportDataClear();
        void ReportBeginConfig();
        void ReportEndConfig();
        void ReportDataUpdated(int column, int row);
        void ReportPublish(string type, string uri);
    }
}
