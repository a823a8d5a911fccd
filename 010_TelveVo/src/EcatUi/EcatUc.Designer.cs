namespace TelveVo.EcatUi {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class EcatUc {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal EcatUc() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TelveVo.EcatUi.EcatUc", typeof(EcatUc).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string ActionAddModelList {
            get {
                return ResourceManager.GetString("ActionAddModelList", resourceCulture);
            }
        }

        internal static string ActionAddWebSite {
            get {
                return ResourceManager.GetString("ActionAddWebSite", resourceCulture);
            }
        }

        internal static string ActionCreatePackage {
            get {
                return ResourceManager.GetString("ActionCreatePackage", resourceCulture);
            }
        }

        internal static string ActionDeleteModelList {
            get {
                return ResourceManager.GetString("ActionDeleteModelList", resourceCulture);
            }
        }
        
        internal static string ErrorAttributeUpdateFailed {
            get {
                return ResourceManager.GetString("ErrorAttributeUpdateFailed", resourceCulture);
            }
        }

        internal static string ErrorCannotDeleteModel {
            get {
                return ResourceManager.GetString("ErrorCannotDeleteModel", resourceCulture);
            }
        }
        
        internal static string ErrorCannotEditRemoteFiles {
            get {
                return ResourceManager.GetString("ErrorCannotEditRemoteFiles", resourceCulture);
            }
        }

        internal static string ErrorCreatingDbInstance {
            get {
                return ResourceManager.GetString("ErrorCreatingDbInstance", resourceCulture);
            }
        }
        
        internal static string ErrorInitingDbInstance {
            get {
                return ResourceManager.GetString("ErrorInitingDbInstance", resourceCulture);
            }
        }
        
        internal static string ErrorNameEmpty {
            get {
                return ResourceManager.GetString("ErrorNameEmpty", resourceCulture);
            }
        }
        
        internal static string ErrorPackageCreationFailed {
            get {
                return ResourceManager.GetString("ErrorPackageCreationFailed", resourceCulture);
            }
        }
        
        internal static string ErrorRemovingModelsFromList {
            get {
                return ResourceManager.GetString("ErrorRemovingModelsFromList", resourceCulture);
            }
        }
        
        internal static string ErrorUrlInvalid {
            get {
                return ResourceManager.GetString("ErrorUrlInvalid", resourceCulture);
            }
        }

        internal static string ErrorWebNameConflict {
            get {
                return ResourceManager.GetString("ErrorWebNameConflict", resourceCulture);
            }
        }

        internal static string FileTypeAllFiles {
            get {
                return ResourceManager.GetString("FileTypeAllFiles", resourceCulture);
            }
        }

        internal static string FileTypeModels {
            get {
                return ResourceManager.GetString("FileTypeModels", resourceCulture);
            }
        }
        
        internal static string FileTypePackages {
            get {
                return ResourceManager.GetString("FileTypePackages", resourceCulture);
            }
        }

        internal static string HeaderConfirmDelete {
            get {
                return ResourceManager.GetString("HeaderConfirmDelete", resourceCulture);
            }
        }
        
        internal static string HeaderConfirmRemove {
            get {
                return ResourceManager.GetString("HeaderConfirmRemove", resourceCulture);
            }
        }

        internal static string HeaderFilterFolder {
            get {
                return ResourceManager.GetString("HeaderFilterFolder", resourceCulture);
            }
        }
        
        internal static string HeaderModelsNItems {
            get {
                return ResourceManager.GetString("HeaderModelsNItems", resourceCulture);
            }
        }
        
        internal static string HeaderModelsOneItem {
            get {
                return ResourceManager.GetString("HeaderModelsOneItem", resourceCulture);
            }
        }
        
        internal static string HeaderModelsSearching {
            get {
                return ResourceManager.GetString("HeaderModelsSearching", resourceCulture);
            }
        }
        
        internal static string HeaderSearchAll {
            get {
                return ResourceManager.GetString("HeaderSearchAll", resourceCulture);
            }
        }
        
        internal static string LabelMissing {
            get {
                return ResourceManager.GetString("LabelMissing", resourceCulture);
            }
        }
        
        internal static string LabelModelNotAvailable {
            get {
                return ResourceManager.GetString("LabelModelNotAvailable", resourceCulture);
            }
        }

        internal static string LabelNewAttribute {
            get {
                return ResourceManager.GetString("LabelNewAttribute", resourceCulture);
            }
        }

        internal static string LabelNoGrouping {
            get {
                return ResourceManager.GetString("LabelNoGrouping", resourceCulture);
            }
        }

        internal static string LabelRootComponents {
            get {
                return ResourceManager.GetString("LabelRootComponents", resourceCulture);
            }
        }
        
        internal static string LabelRootLayouts {
            get {
                return ResourceManager.GetString("LabelRootLayouts", resourceCulture);
            }
        }
        
        internal static string LabelRootLocal {
            get {
                return ResourceManager.GetString("LabelRootLocal", resourceCulture);
            }
        }
        
        internal static string LabelRootModelLists {
            get {
                return ResourceManager.GetString("LabelRootModelLists", resourceCulture);
            }
        }
        
        internal static string LabelRootOtherDocs {
            get {
                return ResourceManager.GetString("LabelRootOtherDocs", resourceCulture);
            }
        }
        
        internal static string LabelRootPackages {
            get {
                return ResourceManager.GetString("LabelRootPackages", resourceCulture);
            }
        }
        
        internal static string LabelRootRemote {
            get {
                return ResourceManager.GetString("LabelRootRemote", resourceCulture);
            }
        }
        
        internal static string LabelRootWeb {
            get {
                return ResourceManager.GetString("LabelRootWeb", resourceCulture);
            }
        }
        
        internal static string LabelUnchanged {
            get {
                return ResourceManager.GetString("LabelUnchanged", resourceCulture);
            }
        }
        
        internal static string MenuItemDetails {
            get {
                return ResourceManager.GetString("MenuItemDetails", resourceCulture);
            }
        }
        
        internal static string MenuItemInstallPackage {
            get {
                return ResourceManager.GetString("MenuItemInstallPackage", resourceCulture);
            }
        }
        
        internal static string MenuItemLargeIcons {
            get {
                return ResourceManager.GetString("MenuItemLargeIcons", resourceCulture);
            }
        }
        
        internal static string MenuItemList {
            get {
                return ResourceManager.GetString("MenuItemList", resourceCulture);
            }
        }
        
        internal static string MenuItemOpenInExplorer {
            get {
                return ResourceManager.GetString("MenuItemOpenInExplorer", resourceCulture);
            }
        }
        
        internal static string MenuItemRefresh {
            get {
                return ResourceManager.GetString("MenuItemRefresh", resourceCulture);
            }
        }
        
        internal static string MenuItemRemoveWebSite {
            get {
                return ResourceManager.GetString("MenuItemRemoveWebSite", resourceCulture);
            }
        }
        
        internal static string MenuItemRename {
            get {
                return ResourceManager.GetString("MenuItemRename", resourceCulture);
            }
        }
        
        internal static string MenuItemScanFileSystem {
            get {
                return ResourceManager.GetString("MenuItemScanFileSystem", resourceCulture);
            }
        }
        
        internal static string MenuItemSmallIcons {
            get {
                return ResourceManager.GetString("MenuItemSmallIcons", resourceCulture);
            }
        }
        
        internal static string MenuItemSynchronize {
            get {
                return ResourceManager.GetString("MenuItemSynchronize", resourceCulture);
            }
        }
        
        internal static string MenuPrimaryGroup {
            get {
                return ResourceManager.GetString("MenuPrimaryGroup", resourceCulture);
            }
        }
        
        internal static string MenuSecondaryGroup {
            get {
                return ResourceManager.GetString("MenuSecondaryGroup", resourceCulture);
            }
        }
        
        internal static string PromptConfirmDelete {
            get {
                return ResourceManager.GetString("PromptConfirmDelete", resourceCulture);
            }
        }
        
        internal static string PromptConfirmDeleteModelList {
            get {
                return ResourceManager.GetString("PromptConfirmDeleteModelList", resourceCulture);
            }
        }
        
        internal static string PromptConfirmRemoveWebSite {
            get {
                return ResourceManager.GetString("PromptConfirmRemoveWebSite", resourceCulture);
            }
        }
        
        internal static string PromptInputModelListName {
            get {
                return ResourceManager.GetString("PromptInputModelListName", resourceCulture);
            }
        }
        
        internal static string ToolTipFileDbIncompleteWarning {
            get {
                return ResourceManager.GetString("ToolTipFileDbIncompleteWarning", resourceCulture);
            }
        }
        
        internal static string ToolTipFileDbSyncingLocal {
            get {
                return ResourceManager.GetString("ToolTipFileDbSyncingLocal", resourceCulture);
            }
        }
        
        internal static string ToolTipFileDbSyncingLocalAndRemote {
            get {
                return ResourceManager.GetString("ToolTipFileDbSyncingLocalAndRemote", resourceCulture);
            }
        }
        
        internal static string ToolTipFileDbSyncingRemote {
            get {
                return ResourceManager.GetString("ToolTipFileDbSyncingRemote", resourceCulture);
            }
        }
        
        internal static string ToolTipFileDbUpToDate {
            get {
                return ResourceManager.GetString("ToolTipFileDbUpToDate", resourceCulture);
            }
        }
        
        internal static string ToolTipFilterExample {
            get {
                return ResourceManager.GetString("ToolTipFilterExample", resourceCulture);
            }
        }
        
        internal static string ToolTipModelConflict {
            get {
                return ResourceManager.GetString("ToolTipModelConflict", resourceCulture);
            }
        }
    }
}
