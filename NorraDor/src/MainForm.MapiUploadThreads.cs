namespace NorraDor
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.Security;
	using System.Management.Automation;
	using System.Management.Automation.Runspaces;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization.Json;
	using System.Net.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading;
	using System.Windows.Forms;
	using System.Collections;
	using System.Xml.Serialization;
	using System.Web;
	using System.Collections.Generic;
	using System.Security.AccessControl;
	using System.Data.OleDb;
	using Microsoft.Exchange.WebServices.Data;
	using Microsoft.Win32;
	using Exchange = Microsoft.Exchange.WebServices.Data;
	using ADODB;

	using Redemption;
	using NorraDor.Custom_Objects;
	using NorraDor.Forms;
	using NorraDor.Utilities;
  using NorraDor.RedemptionCode;

	#region Classes

	public partial class MainForm : Form
	{

	    #region ProcessItems

    public void ProcessItemsMapiUpload(Redemption.RDOFolder tfTargetFolder, Redemption.RDOFolder srSourceFolder, Redemption.RDOSession rdRDOSession, bool TrackErrors, string FolderPath)
	    {
	      Stopwatch watch = new System.Diagnostics.Stopwatch();
	      watch.Start();
	      List<string> idList = new List<string>();

	      Utils.DebugLog("Getting Current PST Folder Items",false);

	      //get all Ids and return in hash table
	      List<Hashtable> H = RDOUtils.GetFolderHashDup(tfTargetFolder);
	      Hashtable HEWS = H[0];
	      Hashtable HEWSextended = H[1];

	      int totalSize = 0;

	      bool writeFolderLog = false;

	      CurrentFolderItemCountProcessedVal = 0;
	      CurrentFolderItemCountCVal = 0;
		CurrentFolderName = "";
		CurrentFolderDataProccessed = 0;

	      int batchSizeThreshold = 5 * 1024 * 1024; // 5 MB
	      int batchSizeMaxItems = 49; // Usual mailbox quota shouldn't handle more than ~50 items at each batch

	      ADODB.Recordset MAPIFolderRS = null;

	      //loop through source items
	      if (FilterString == "")
	      {
      	      MAPIFolderRS = (ADODB.Recordset)srSourceFolder.Items.MAPITable.ExecSQL("Select EntryId,\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\",\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\",ReceivedTime,Subject,Size from Folder");            
	      }

	      if (MAPIFolderRS.RecordCount > 0 && !TrackErrors)
	      {
	        CurrentFolderName = FolderPath;
	        CurrentFolderItemCountCVal = MAPIFolderRS.RecordCount;
	        writeFolderLog = true;
	      }

	      while (!MAPIFolderRS.EOF)
	      {

	        try
	        {
	          string mSize = "";

	          //POSSIBLY BINDED TO SQL QUERY!
	          if (MAPIFolderRS.Fields["Size"].Value != null && MAPIFolderRS.Fields["Size"].Value is int)
	          {
	            var tvalue = ((int)MAPIFolderRS.Fields["Size"].Value) / BUFFER_SIZE;
	            mSize = tvalue.ToString();
	          }

	          if (pstProccessedSized < pstTotalSize && MAPIFolderRS.Fields["Size"].Value != null && MAPIFolderRS.Fields["Size"].Value is int && !TrackErrors)
	          {
	            CurrentFolderDataProccessed = CurrentFolderDataProccessed + ((int)MAPIFolderRS.Fields["Size"].Value) / BUFFER_SIZE;
	            pstProccessedSized = pstProccessedSized + ((int)MAPIFolderRS.Fields["Size"].Value) / BUFFER_SIZE;
	          }

	          // POSSIBLY BINDED TO SQL QUERY!
	          string MAPISubject = "";
	          if (MAPIFolderRS.Fields["Subject"].Value != System.DBNull.Value)
	          {
	            object field = MAPIFolderRS.Fields["Subject"].Value;
	            if (field is String)
	            {
	              MAPISubject = (String)field;
	            }
	          }

	          // POSSIBLY BINDED TO SQL QUERY!
	          string internetMessageId = "";
	          try
	          {
	            if (MAPIFolderRS.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\""].Value != System.DBNull.Value)
	            {
	              internetMessageId = (String)MAPIFolderRS.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x65E00102\""].Value;
	            }
	          }
	          catch { }

	          // POSSIBLY BINDED TO SQL QUERY!
	          string messageClass = "";
	          try
	          {
	            if (MAPIFolderRS.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\""].Value != System.DBNull.Value)
	            {
	              messageClass = (String)MAPIFolderRS.Fields["\"http://schemas.microsoft.com/mapi/proptag/0x300B0102\""].Value;
	              // Despite not allowed by Exchange Server schema (ref. http://msdn.microsoft.com/en-us/library/ms511298(v=exchg.10).aspx), possibly some message classes are empty... 
	              if ((messageClass == null) || (messageClass == ""))
	              {
	                // ...so we replace it with a dummy string, which is not a valid message class!
	                messageClass = "Ignore";
	              }
	            }
	          }
	          catch { }

	          string MAPIEntryID = "";
	          if (MAPIFolderRS.Fields["EntryId"].Value != null)
	          {
	            MAPIEntryID = (String)MAPIFolderRS.Fields["EntryId"].Value;
	          }

	          string messageDate = "";
	          if (MAPIFolderRS.Fields["ReceivedTime"].Value != null)
	          {
	            object field = MAPIFolderRS.Fields["ReceivedTime"].Value;
	            if (field is DateTime)
	            {
	              DateTime mDT = (DateTime)field;
	              messageDate = mDT.ToString();
	            }
	          }

	          int combinedHash = (messageClass + MAPISubject + messageDate).GetHashCode();

	          TotalItemCount = TotalItemCount + 1;
	          CurrentFolderItemCountProcessedVal = CurrentFolderItemCountProcessedVal + 1;
	          
	          if (HEWS.ContainsKey(internetMessageId))
	          {
	            if (!TrackErrors)
	            {
	              Utils.DebugLog("Skipping Message already exists " + messageDate + "   " + MAPISubject + " Size : " + mSize + " KB", false);
	            }
	            continue;
	          } // end exists

	          if (HEWSextended.ContainsKey(combinedHash))
	          {
	            if (!TrackErrors)
	            {
	              Utils.DebugLog("Skipping Message already exists " + messageDate + "   " + MAPISubject + " Size : " + mSize + " KB", false);
	            }
	            continue;
	          } // end hashexists
	          
	          // batch handle item that doesn't exist on target
	          if (!TrackErrors)
	          {
	            // Fix to handle large batches
	            totalSize = totalSize + (int)MAPIFolderRS.Fields["Size"].Value;

	            if (idList.Count > 0 && (idList.Count > batchSizeMaxItems || totalSize > batchSizeThreshold))
	            {
	              try
	              {
	                string[] idListA = new string[idList.Count];
	                int idListPos = 0;
	                foreach (string itemId in idList)
	                {
	                  idListA[idListPos] = itemId;
	                  idListPos = idListPos + 1;
	                }
	                Utils.DebugLog("Copy batch of " + idListA.Length.ToString() + " items", false);
	                CopyStartTime = DateTime.Now;
	                copyinProgress = true;
	                CopyStartWarn = false;
	                srSourceFolder.Items.CopyMultiple(idListA, tfTargetFolder);
	              }
	              catch (Exception ex)
	              {
	                if (TrackErrors)
	                {
	                  errorCount = errorCount + 1;
	                }
	                Utils.DebugLog("##### - Problems with batch copy : " + ex.Message, false);
	              }
	              // clear the item id list for next batch
	              finally
	              {
	                copyinProgress = false;
	                CopyStartWarn = false;
	                idList.Clear();
	                totalSize = (int)MAPIFolderRS.Fields["Size"].Value;
	                GC.Collect();
	              }
	            } // end write item to target

	            // write items to log file
	            Utils.DebugLog("Processing Message " + messageDate + "   " + MAPISubject + " Size : " + mSize + " KB", false);
	            idList.Add(MAPIEntryID);
	          }
	          else
	          {
	            Utils.DebugLog("Retry - Processing Message " + messageDate + "   " + MAPISubject + " Size : " + mSize + " KB", false);
	            string[] singleItem = new string[1];
	            singleItem[0] = MAPIEntryID;
	            srSourceFolder.Items.CopyMultiple(singleItem, tfTargetFolder);
	          }
	          // end write items to log file

	        }
	        catch (System.Exception ex)
	        {
	          Utils.LogException(ex);
	          Utils.DebugLog("##### - Error Proccesing Message : " + ex.Message, false);
	          //handle exception and move to next item.
	          if (TrackErrors)
	          {
	            errorCount = errorCount + 1;
	          }
	          copyinProgress = false;
	        }
	        finally
	        {
	          MAPIFolderRS.MoveNext();
	        }
	      }

	      //write the remaining items for transfer
	      if (idList.Count > 0)
	      {
	        try
	        {
	          string[] idListA = new string[idList.Count];
	          int idListPos = 0;
	          foreach (string itemId in idList)
	          {
	            idListA[idListPos] = itemId;
	            idListPos = idListPos + 1;
	          }
	          CopyStartTime = DateTime.Now;
	          copyinProgress = true;
	          CopyStartWarn = false;
	          Utils.DebugLog("Copy batch of " + idListA.Length.ToString() + " items", false);
	          srSourceFolder.Items.CopyMultiple(idListA, tfTargetFolder);
	          idList.Clear();
	        }
	        catch (Exception ex)
	        {
	          copyinProgress = false;
	          Utils.DebugLog("##### - Problems with batch copy : " + ex.Message, false);
	          if (TrackErrors)
	          {
	            errorCount = errorCount + 1;
	          }
	        }

	      }

	      if (writeFolderLog)
	      {
        	CurrentFolderName = "";
	        CurrentFolderItemCountCVal = 0;
	        CurrentFolderDataProccessed = 0;
	      }

	      if (!TrackErrors)
	      {
	        watch.Stop();
	        Utils.DebugLog("----- Processed " + CurrentFolderItemCountCVal + " Items in " + Math.Round(watch.Elapsed.TotalSeconds, 0).ToString() + " Seconds", true);
	        watch.Reset();
	      }
	      GC.Collect();
	    }
    private void uploadThread(Microsoft.Exchange.WebServices.Data.Folder ewsFolder, Custom_Objects.ImportQueueItem QueuetItem)
	    {
	      DateTime lastStatusUpdate = System.DateTime.Now;
	      // change to run forever -> wait for batches
	      while (uploadThreadRun)
	      {
	        if (uploadThreadQueue.Count > 0 && CallbackDelegates.Count < MaxThreadCountNum)
	        {
	          for (int i = uploadThreadQueue.Count - 1; i >= 0; i--)
	          {

	            if (commitThread.Count < MaxThreadCountNum || Office365Version == 14)
	            {
	              if (CallbackDelegates.Count < MaxThreadCountNum)
	              {
	                if (freeProgBars.Count > 0)
	                {
	                  try
	                  {
	                    ProgressMax(uploadThreadQueue[i].BatchSize, freeProgBars[0]);
	                    UsedProgBars.Add(uploadThreadQueue[i].Guid, freeProgBars[0]);
	                    freeProgBars.RemoveAt(0);
	                  }
	                  catch (Exception)
	                  {

	                  }
	                }
	                //We only need one delegate and we only need to invoke again when it's complete
	                UploadBatchDataDelegate uploaddelegate = new UploadBatchDataDelegate(UploadBatchData);

	                CallbackDelegates.Add(uploadThreadQueue[i].Guid, uploaddelegate);
	                commitThread.Add(uploadThreadQueue[i].Guid);
	                // wait 10 second before launching the next copy to let backend connections spool up
	                if (uploadDelay)
	                {
	                  System.Threading.Thread.Sleep(10000);
	                }
	                //Execute=the delegate
	                uploaddelegate.BeginInvoke(uploadThreadQueue[i].Credentials, ewsFolder, ImportErrors, true, false, uploadThreadQueue[i].Guid, QueuetItem, UploadDataBatchCompleted,
	                                            (object)uploadThreadQueue[i].Guid);
	                uploadThreadQueue.RemoveAt(i);
	              }
	            }
	          }


	        }
	        else
	        {
	          System.Threading.Thread.Sleep(2000);
	        }

	        //Pause based on user activation
	        if (PauseUpload)
	        {
	          System.Threading.Thread.Sleep(2000);
	        }
	      }
	    }
    private void uploadThreadMAPI(Redemption.RDOFolder tfTargetFolder, Microsoft.Exchange.WebServices.Data.Folder ewsFolder, Custom_Objects.ImportQueueItem QueuetItem)
	    {
	      // change to run forever -> wait for batches
	      DateTime lastStatusUpdate = System.DateTime.Now;
	      while (uploadThreadRun)
	      {
		    if (MapiUploadQueue.Count > 0 )
	        {
			      // copy the first available folder
			      Redemption.RDOFolder copyFolderF = MapiUploadQueue[0];

			      try
			      {
			        string[] itemIDs = new string[copyFolderF.Items.Count];
			        int itemId = 0;
		            for(int i = 1; i <= copyFolderF.Items.Count; i++)
			        {
      		          itemIDs[itemId] = copyFolderF.Items[i].EntryID;
    			      itemId++;
			        }

			        Utils.DebugLog("Copy batch of " + itemIDs.Length.ToString() + " items", false);
			        CopyStartTime = DateTime.Now;
			        copyinProgress = true;
			        CopyStartWarn = false;
					
					Stopwatch watch = new System.Diagnostics.Stopwatch();
					watch.Start();
        	        copyFolderF.Items.CopyMultiple(itemIDs, tfTargetFolder);
					watch.Stop();
				    if (watch.Elapsed.TotalSeconds < 2)
	                {
                      Utils.DebugLog("Mapi upload complete : time : " + watch.Elapsed.TotalSeconds.ToString(), false);
				      for (int i = 1; i <= copyFolderF.Items.Count; i++)
	                  {
				         Utils.DebugLog("---- " + copyFolderF.Items[i].Subject + " : " + copyFolderF.Items[i].Size, false);
                      }
				    }
					else
					{
			      		Utils.DebugLog("Mapi upload complete : time : " + watch.Elapsed.TotalSeconds.ToString(), false);
					}
					MAPITime = MAPITime + Convert.ToInt64(watch.Elapsed.TotalSeconds);
			        MapiUploadQueue.Remove(copyFolderF);
				    copyFolderF.Delete();

				  }
			      catch (System.Exception ex)
			      {
      		           Utils.DebugLog("##### Mapi Upload processing error " + ex.Message, false);
					   MapiUploadQueue.Remove(copyFolderF);
				       copyFolderF.Delete();
      			       // likely an outlook issue
			           System.Threading.Thread.Sleep(60000);

			      }
	        }
	        else
	        {
	          // wait for item import to complete
	          System.Threading.Thread.Sleep(1000);
	        }
	      }
	    }

	    #endregion
	}
	#endregion
}
