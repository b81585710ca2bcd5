/*
 * Shows a prefetched public folder tree in a dialog, fills in child folders only when a node is
 * first expanded, and on the button click writes the chosen folder into static fields on MainForm
 * before closing. The caller passes the root node and two flags: useEWS decides whether node Tags
 * hold EWS Folder objects or ready-made string arrays, and pfSource decides whether the result is
 * a full FolderSync source description or a two-element path and entry-id array. Errors in either
 * handler are shown in a message box and leave the dialog open.
 */
using NorraDor.Custom_Objects;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorraDor.Forms
{
    public partial class SelectPublicFolderDestination : Form
    {
        //Public Folder tree root node
        public TreeNode tnRoot;
        /// <summary>
        /// When true, every selectable node's Tag must be an EWS Folder; when false it must be a
        /// string[] that is handed back unchanged.
        /// </summary>
        public bool useEWS;
        /// <summary>
        /// Switches the dialog between picking a sync source (title and FolderSync result) and
        /// picking a destination (string[] result).
        /// </summary>
        public bool pfSource;

        public SelectPublicFolderDestination(TreeNode tnNode, bool UseEWS, bool pfSourceSet)
        {
            InitializeComponent();
            // The node is only kept here; it is attached to the TreeView in the Load handler after
            // the controls exist.
            tnRoot = tnNode;
            useEWS = UseEWS;
            pfSource = pfSourceSet;
        }

        private void SelectPublicFolderDestination_Load(object sender, EventArgs e)
        {
            // Only the title changes here; the Designer title is the destination wording.
            if (pfSource)
            {
                this.Text = "Select Source Public Folder";
            }

            //Clear existing folder tree
            nfpPublicFolderSelectTree.Nodes.Clear();
            //Add prefetched public folder tree
            nfpPublicFolderSelectTree.Nodes.Add(tnRoot);
        }

        /// <summary>
        /// Builds the result from the selected node and stores it in MainForm, then closes; any
        /// exception skips Close, so the user can pick again.
        /// </summary>
        private void ntfSelectFolder_Click(object sender, EventArgs e)
        {
            try
            {
                if (useEWS)
                {
                    ExtendedPropertyDefinition PR_ENTRYID = new ExtendedPropertyDefinition(0x0FFF, MapiPropertyType.Binary);
                    //SourceKey extended Property Definition
                    ExtendedPropertyDefinition PR_SOURCE_KEY = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);

                    // With no node selected this throws a NullReferenceException, which the catch
                    // below turns into a message box.
                    string strPath = nfpPublicFolderSelectTree.SelectedNode.Name;
                    //Build path up to the root parent
                    for (TreeNode tnPar = nfpPublicFolderSelectTree.SelectedNode; tnPar.Parent != null && tnPar.Parent.Parent != null; tnPar = tnPar.Parent)
                    {
                        // Prepends each ancestor's Name below the root node, which stands for the
                        // public folder root: B under A gives A\B, then \A\B with the leading
                        // backslash below.
                        strPath = tnPar.Parent.Name + "\\" + strPath;
                    }
                    // Index 0 holds the backslash path and index 1 the entry id as uppercase hex
                    // with no dashes.
                    string[] strPublivFolder = new string[2];
                    strPublivFolder[0] = "\\" + strPath;
                    //Save selected folder and close form
                    Folder fldSource = (Folder)nfpPublicFolderSelectTree.SelectedNode.Tag;
                    object objBinary = null;
                    // If the property is missing, index 1 stays null and that null is passed on in
                    // either result.
                    if (fldSource.TryGetProperty(PR_ENTRYID, out objBinary))
                    {
                        byte[] klpBinary;
                        klpBinary = (byte[])objBinary;
                        //Entry id byte array converted to hex string
                        strPublivFolder[1] = BitConverter.ToString(klpBinary).Replace("-", "");
                    }
                    if (pfSource)
                    {
                        //get sourcekey
                        FolderSync srcFolder = new FolderSync();
                        // The entry id from the destination path array is reused, so both result
                        // kinds carry the same hex form.
                        srcFolder.EntryId = strPublivFolder[1];
                        object objSourceBinary = null;
                        if (fldSource.TryGetProperty(PR_SOURCE_KEY, out objSourceBinary))
                        {
                            byte[] slpBinary;
                            slpBinary = (byte[])objSourceBinary;
                            //source key byte array converted to hex string
                            srcFolder.SourceKey = BitConverter.ToString(slpBinary).Replace("-", "");
                        }
                        //Load folder class, permissions and PF proxy (set only on mail-enabled folders) for the hierarchy sync
                        ExtendedPropertyDefinition PR_PF_PROXY = new ExtendedPropertyDefinition(0x671D, MapiPropertyType.Binary);
                        // Child folders fetched in BeforeExpand carry only id, display name, child
                        // count, source key and entry id, so the folder is reloaded here to get
                        // its class, permissions and proxy property.
                        PropertySet psSource = new PropertySet(BasePropertySet.FirstClassProperties);
                        psSource.Add(FolderSchema.Permissions);
                        psSource.Add(PR_PF_PROXY);
                        fldSource.Load(psSource);
                        srcFolder.FolderClass = fldSource.FolderClass;
                        foreach (KeyValuePair<string, FolderPermission> fpPermission in EWSCode.EWSUtils.PermissionToDictionary(fldSource))
                        {
                            FolderPermission fpSource = fpPermission.Value;
                            // Keys "default" and "anonymous" mark the two built-in entries; every
                            // other key counts as a named user.
                            FLDACE pfFolderACE = new FLDACE
                            {
                                IsDefault = fpPermission.Key == "default",
                                IsAnonymous = fpPermission.Key == "anonymous",
                                CanReadItems = fpSource.ReadItems == FolderPermissionReadAccess.FullDetails,
                                CanCreateItems = fpSource.CanCreateItems == true,
                                CanEditOwn = fpSource.EditItems > PermissionScope.None,
                                CanDeleteOwn = fpSource.DeleteItems > PermissionScope.None,
                                CanEditAll = fpSource.EditItems == PermissionScope.All,
                                CanDeleteAll = fpSource.DeleteItems == PermissionScope.All,
                                CanCreateSubFolders = fpSource.CanCreateSubFolders == true,
                                IsFolderOwner = fpSource.IsFolderOwner == true,
                                IsFolderContact = fpSource.IsFolderContact == true,
                                IsFolderVisible = fpSource.IsFolderVisible == true
                            };
                            //Rights is the MAPI rights mask, e.g. read 0x1 + visible 0x400 = 1025 = ROLE_REVIEWER
                            pfFolderACE.Rights = (Redemption.rdoAccessRights)((pfFolderACE.CanReadItems ? 0x1 : 0) | (pfFolderACE.CanCreateItems ? 0x2 : 0) | (pfFolderACE.CanEditOwn ? 0x8 : 0) | (pfFolderACE.CanDeleteOwn ? 0x10 : 0) | (pfFolderACE.CanEditAll ? 0x20 : 0)
                                | (pfFolderACE.CanDeleteAll ? 0x40 : 0) | (pfFolderACE.CanCreateSubFolders ? 0x80 : 0) | (pfFolderACE.IsFolderOwner ? 0x100 : 0) | (pfFolderACE.IsFolderContact ? 0x200 : 0) | (pfFolderACE.IsFolderVisible ? 0x400 : 0));
                            // Entries are keyed by the same string returned by
                            // PermissionToDictionary.
                            srcFolder.Permissions.Add(fpPermission.Key, pfFolderACE);
                        }
                        object objProxyBinary = null;
                        // A folder without the proxy property keeps MailEnabled and ProxyGUID at
                        // whatever FolderSync sets by default.
                        if (fldSource.TryGetProperty(PR_PF_PROXY, out objProxyBinary))
                        {
                            srcFolder.MailEnabled = true;
                            //proxy guid matches the objectGUID key of the AD proxy list
                            srcFolder.ProxyGUID = new Guid((byte[])objProxyBinary).ToString();
                        }
                        //Add Folder path to public folder object
                        srcFolder.FolderPath = strPublivFolder[0];
                        // The source and destination results go to separate static fields, so a
                        // source pick does not overwrite a chosen destination.
                        MainForm.SelectedPublicFolderSource = srcFolder;
                    }
                    else
                    {
                        MainForm.SelectedPublicFolderDestination = strPublivFolder;
                    }

                }
                else
                {
                    // Without EWS the node Tag is cast straight to string[]; another Tag type
                    // throws an InvalidCastException, caught below.
                    MainForm.SelectedPublicFolderDestination = (string[])nfpPublicFolderSelectTree.SelectedNode.Tag;
                }

                // Reached only if every step above succeeded.
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Save folder error : " + ex.Message, "Save Folder Error");
            }
        }

        private void nfpPublicFolderSelectTree_AfterSelect(object sender, TreeViewEventArgs e)
        {

        }

        /// <summary>
        /// Expands a folder lazily: a node with children has a single "__BlankFill" placeholder,
        /// which is swapped for the real subfolders on the first expansion.
        /// </summary>
        private void nfpPublicFolderSelectTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                //Node is expanded for first time, fetch child folders
                if ((e.Node.Tag is Folder) && e.Node.Text != "Public Folder Root" && (e.Node.FirstNode.Text == "__BlankFill"))
                {
                    // The placeholder is renamed so the check above fails on later expansions and
                    // the folders are not fetched twice.
                    this.Cursor = Cursors.WaitCursor;
                    e.Node.FirstNode.Text = "Retrieving child folders";
                    e.Node.FirstNode.Name = "Retrieving child folders";
                    //Search all subfolders under the expanded public folder
                    Folder fldSource = (Folder)e.Node.Tag;

                    // Pages of up to 1000 folders; FindFolders returns only direct children of
                    // fldSource.
                    FolderView fvFolderView = new FolderView(1000);
                    ExtendedPropertyDefinition PR_ENTRYID = new ExtendedPropertyDefinition(0x0FFF, MapiPropertyType.Binary);
                    //SourceKey extended Property Definition
                    ExtendedPropertyDefinition PR_SOURCE_KEY = new ExtendedPropertyDefinition(0x65E0, MapiPropertyType.Binary);
                    // IdOnly plus these four properties keeps each page small; the click handler
                    // reloads the extra data it needs.
                    fvFolderView.PropertySet = new PropertySet(BasePropertySet.IdOnly);
                    fvFolderView.PropertySet.Add(FolderSchema.DisplayName);
                    fvFolderView.PropertySet.Add(FolderSchema.ChildFolderCount);
                    fvFolderView.PropertySet.Add(PR_SOURCE_KEY);
                    fvFolderView.PropertySet.Add(PR_ENTRYID);

                    FindFoldersResults funFldResult = null;
                    do
                    {
                        funFldResult = fldSource.FindFolders(fvFolderView);
                        foreach (Folder folderInfo in funFldResult.Folders)
                        {
                            TreeNode tnParent = new TreeNode(folderInfo.DisplayName);
                            tnParent.Name = folderInfo.DisplayName;
                            tnParent.Text = folderInfo.DisplayName;
                            tnParent.Tag = folderInfo;
                            // Folders with children get their own placeholder so the tree shows an
                            // expand box and this handler runs again for them.
                            if (folderInfo.ChildFolderCount > 0)
                            {
                                TreeNode tnBlank = new TreeNode("__BlankFill");
                                tnParent.Nodes.Add(tnBlank);
                            }

                            //Add Folder as treenode
                            e.Node.Nodes.Add(tnParent);
                        }
                        // Moving the offset by the count returned walks the pages: 2500 subfolders
                        // take three calls at offsets 0, 1000 and 2000.
                        fvFolderView.Offset += funFldResult.Folders.Count;

                    } while (funFldResult.MoreAvailable);
                    this.Cursor = Cursors.Default;
                    // New children were appended after the placeholder, so FirstNode is still the
                    // placeholder and only it is removed.
                    e.Node.FirstNode.Remove();
                }
            }
            catch (Exception ex)
            {
                // The cursor is reset here too, since the exception skips the reset inside the
                // try.
                this.Cursor = Cursors.Default;
                MessageBox.Show("Folder expand error " + ex.Message, "Folder expand error");
            }
        }
    }
}
