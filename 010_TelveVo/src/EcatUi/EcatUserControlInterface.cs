using System;
using System.Runtime.InteropServices;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.EcatUi
{
    /// <summary>
    /// Interface for support use of the EcatUserControl in the VC Studio either
    /// as a plug in user interface inside the studio itself and as a main user 
    /// interface for VC Designe and VC Proxy.
    /// </summary>
    [GuidAttribute("987A1AC7-493A-450a-BA5B-C83B98CE3858"),ComVisible(true)]
    public interface EcatUserControlInterface {
        /// <summary>
        /// Sets the GUI into the main mode, such as when used inside the VC Designer.
        /// In this mode reflects the functionality to user requirements of the main
        /// application. For example when in the VC Studio all model loading is done to
        /// the plug in mode window even though the drag and drop panel is in the centarl area, but when
        /// in the VC Designer it needs to load to the central layout area.
        /// </summary>
        ProductVersion MainApplicationProductVersion { set; get; }
        /// <summary>Sets and returns visibility settings from ECAT UI in string array format
        /// </summary>
        string [,] Settings { get; set; }
        /// <summary>
        /// Places a copy of the specified component onto the currently open layout.
        /// </summary>
        /// <param name="vcid">VCID of the component to be added to the layout</param>
        void AddComponentToCurrentlyOpenLayout( string vcid);
        /// <summary>
        /// Adds and occurence of the specified context command string in to the model context menus for all model lists.
        /// Added commands persist until the command name string is passed to removeModelContextCommand or 
        ///  if  no string is specified, the context command menu is cleared.
        /// </summary>
        ///<param name="commandName">Model context command name string that will be added to the model context menus.</param>
        void AddModelContextCommand(string commandName);
        /// <summary>
        /// Clears the specified EcatUserControlListener from being the listener for this control.
        /// </summary>
        void ClearListener();
        /// <summary>
        /// Clears the visibility and grouping level information that has been set using ECAT UI.
        /// </summary>
        void ClearSettings();

        /// <summary>
        /// Builds a named model list from the given model URLs.
        /// </summary>
        void CreateModelList( string listName, string [] urls );

        /// <summary>
        /// Refreshes the content of the tree view on the left side of the drag and drop panel.
        /// </summary>
        void RefreshEcatTree();
        /// <summary>
        /// Removes one or more occurrences of the specified componet from the currently open layout if so displays.
        /// This method provices no error messages in case no component was remvoed because of either no component with the specified VCID
        /// on the layout or no layout open.
        /// </summary>
        /// <param name="vcid">VCID of the component to be removed from the CurrentlyOpenLayout.</param>
        void RemoveComponentFromCurrentlyOpenLayout( string vcid );
        /// <summary>
        /// Replaces all components on the Currently Open Layout (layout with focus with the specified vcids.
        /// Current layout will be removed and replaced with specified vcids from the currently open layout.
        /// </summary>
        /// <param name="vcids">Collection of vcid Guid strings.</param>
        void ReplaceCurrentlyOpenComponents( string [] vcids);
        /// <summary>
        /// Resizes the EcatUserControl to fit the specified dimensions.
        /// </summary>
        /// <param name="width">Desired width of the control.</param>
        /// <param name="height">Desired height of the control.</param>
        void ResizeControl(int width, int height);
        /// <summary>
        /// Sets the specified EcatUserControlListener as the listener for events from this control.
        /// On the initial setup this interface should be called for Package API version 4.0 of later versions
        /// of TelveVo to work properly.
        /// </summary>
        void SetListener(EcatUserControlListener l);

    }
}
