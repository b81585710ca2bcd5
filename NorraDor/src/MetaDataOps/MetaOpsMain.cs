using System;
using System.Collections.Generic;
using NorraDor.Custom_Objects;
using System.Text;
using System.IO;
using System.Xml;
using Redemption;

namespace NorraDor.MetaDataOps
{
    class MetaOpsMain
    {
        /// <summary>
        ///     Method thats main purpose is to export the meta data from Outlook Autocomplete cache
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="acCache"></param>
        internal static void ExportOutlookAutoComplete(string FileName, Dictionary<string, object> acCache)
        {

            //Streamwrite to write data to csv file
            StreamWriter autoCompleteWriter = new StreamWriter(FileName, false);
            string headerLine = "SMTPAddress,Name,DisplayAs,RecipientType,Weight,Address,AddressType";
            autoCompleteWriter.WriteLine(headerLine);

            //The redemption AutoComplete object
            foreach (var entryRDO in acCache.Values)
            {

                //ensure the entry is a redemption nickname object
                if (entryRDO is RDONickName)
                {
                    string strSMTPAddress = "" ;
                    string strName = "";
                    string strDisplayAs = "";
                    string strRecipientType = "";
                    string strWeight = "";
                    string strAddress = "";
                    string strAddressType = "";


                    //check for the Address value 
                    if (((IRDONickName)((RDONickName)entryRDO)).Address != null)
                    {
                        strAddress = ((IRDONickName)((RDONickName)entryRDO)).Address;
                    }

                    if (((IRDONickName)((RDONickName)entryRDO)).SMTPAddress != null)
                    {
                        strSMTPAddress = ((IRDONickName)((RDONickName)entryRDO)).SMTPAddress;
                    }

                    var iWeight = ((IRDONickName) ((RDONickName) entryRDO)).Weight;
                    strWeight = ((IRDONickName)((RDONickName)entryRDO)).Weight.ToString();

                    if (((IRDONickName)((RDONickName)entryRDO)).Name != null)
                    {
                        strName = (((IRDONickName)((RDONickName)entryRDO)).Name.ToString());
                    }

                    if (((IRDONickName) ((RDONickName) entryRDO)).AddressType != null)
                    {
                        strAddressType = (((IRDONickName)((RDONickName)entryRDO)).AddressType.ToString());
                    }

                    if (((IRDONickName)((RDONickName)entryRDO)).DisplayAs != null)
                    {
                        strDisplayAs = (((IRDONickName)((RDONickName)entryRDO)).DisplayAs.ToString());
                    }

                    var iRecipientType = ((IRDONickName) ((RDONickName) entryRDO)).RecipientType;
                    strRecipientType = (((IRDONickName)((RDONickName)entryRDO)).RecipientType.ToString());

                    string newline = "\"" + strSMTPAddress + "\",\"" + strName.Replace("\"", "\"\"") + "\",\"" + strDisplayAs.Replace("\"", "\"\"") + "\",\"" +
                                     strRecipientType + "\",\"" + strWeight + "\",\"" + strAddress + "\",\"" +
                                     strAddressType + "\"";
                    autoCompleteWriter.WriteLine(newline);

                }

            }
            //flush file writer
            autoCompleteWriter.Close();
            autoCompleteWriter.Dispose();


        }

        /// <summary>
        ///     Method to export the OWA Autocomplete cache ready for Meta Data Import
        /// </summary>
        /// <param name="rdRDOSession"></param>
        /// <param name="fnFileName"></param>
        internal static void ExportOWAAutoComplete(RDOSession rdRDOSession, string fnFileName)
        {


            //look for instances of the message class : IPM.Configuration.OWA.AutocompleteCache 
            for (int i = 1; rdRDOSession.Stores.DefaultStore.RootFolder.HiddenItems.Count >= i; i++)
            {
                var aitemOwaItem = rdRDOSession.Stores.DefaultStore.RootFolder.HiddenItems[i];

                if (aitemOwaItem.MessageClass != null && aitemOwaItem.MessageClass == "IPM.Configuration.OWA.AutocompleteCache")
                {
                    if (aitemOwaItem.Fields["0x7C080102"] != null)
                    {
                        var odAutocomplete = aitemOwaItem.Fields["0x7C080102"];

                        //ensure the object returned from fields has data
                        if (odAutocomplete is System.Object[])
                        {
                            //allocate the size of the array eqaul to the value returned
                            byte[] dataArray = new byte[((object[])odAutocomplete).Length];

                            //for arraylength     
                            for (int fnxCounter = 0; fnxCounter < dataArray.Length; fnxCounter++)
                            {
                                // convert and allocate the value to the new array
                                dataArray[fnxCounter] = Convert.ToByte(((object[])odAutocomplete)[fnxCounter]);
                            }

                            //XMLWriter needs stream or direct to file. Since we now have a byte array we need to convert to a stream first;

                            var xDocument = new XmlDocument();
                            xDocument.XmlResolver = null;
                            var mStream = new MemoryStream(dataArray);
                            //load the incoming XML document from the field data to the XmlDoc.
                            xDocument.Load(mStream);
                            //save the document to the filename
                            using (var fsOutput = new FileStream(fnFileName, FileMode.Create))
                            {
                                xDocument.Save(fsOutput);
                            }

                        }
                    }
                }
            }

        }

        /// <summary>
        ///     Method to export the OWA Signature from a hidden item on the exchange server ready for import
        /// </summary>
        /// <param name="rdRDOSession"></param>
        /// <param name="fnFileName"></param>
        internal static void ExportOWASignature(RDOSession rdRDOSession, string fnFileName)
        {

            OWASignature OWASigniture = new OWASignature();

            //look for instances of the message class : IPM.Configuration.OWA.UserOptions 
            for (int i = 1; rdRDOSession.Stores.DefaultStore.RootFolder.HiddenItems.Count >= i; i++)
            {
                var aitemOwaItem = rdRDOSession.Stores.DefaultStore.RootFolder.HiddenItems[i];

                if (aitemOwaItem.MessageClass != null && aitemOwaItem.MessageClass == "IPM.Configuration.OWA.UserOptions")
                {
                    if (aitemOwaItem.Fields["0x7C070102"] != null)
                    {
                        //the object contained in the OWA custom field
                        var oSignature = aitemOwaItem.Fields["0x7C070102"];
                        //ensure the object returned from fields has data
                        if (oSignature is System.Object[])
                        {
                            //allocate the size of the array eqaul to the value returned
                            byte[] dataArray = new byte[((object[])oSignature).Length];

                            //for arraylength     
                            for (int fnxCounter = 0; fnxCounter < dataArray.Length; fnxCounter++)
                            {

                                // allocate the value to new array
                                dataArray[fnxCounter] = Convert.ToByte(((object[])oSignature)[fnxCounter]);

                            }
                            //XMLWriter needs stream or direct to file. Since we now have a
                            //byte array we need to convert to a stream first;
                            var xDocument = new XmlDocument();
                            xDocument.XmlResolver = null;
                            var mStream = new MemoryStream(dataArray);


                            xDocument.Load(mStream);
                            var elemList = xDocument.GetElementsByTagName("Data");

                            //iterate through the XML looking for nodes signaturehtml and signaturetext
                            if (elemList.Count > 0)
                            {
                                foreach (XmlNode childnode in elemList[0].ChildNodes)
                                {
                                    if (childnode.Attributes["k"].Value != null &&
                                        childnode.Attributes["k"].Value == "18-signaturehtml" &&
                                        childnode.Attributes["v"].Value.Length > 3)
                                    {
                                        OWASigniture.signaturehtml = childnode.Attributes["v"].Value.Substring(3);


                                    }
                                    if (childnode.Attributes["k"].Value != null &&
                                        childnode.Attributes["k"].Value == "18-signaturetext" &&
                                        childnode.Attributes["v"].Value.Length > 3)
                                    {
                                        OWASigniture.signaturetext = childnode.Attributes["v"].Value.Substring(3);

                                    }


                                }

                            }



                        }
                    }

                }
            }

            if (File.Exists(fnFileName))
            {
                //delete the old file if present
                File.Delete(fnFileName);
            }

            var xXmlText = new XmlTextWriter(fnFileName, Encoding.UTF8);

            xXmlText.WriteStartElement("OWASigniture");
            xXmlText.WriteStartElement("signaturehtml");
            xXmlText.WriteAttributeString("value", OWASigniture.signaturehtml);
            xXmlText.WriteEndElement();
            xXmlText.WriteStartElement("signaturetext");
            xXmlText.WriteAttributeString("value", OWASigniture.signaturetext);
            xXmlText.WriteEndElement();
            xXmlText.WriteEndElement();
            xXmlText.Flush();
            xXmlText.Close();
        }
    }

}
