/*
 * Describes an uploaded receipt file: its optional links to a report, expense or trip, the amounts
 * read from it, image sizes and file sizes, and the state of background reading. GetStatus turns
 * these fields into a display text and a colour, checking them in a fixed order. A deletion
 * countdown comes first; for processed files the reading results follow, and for other files the
 * processing or error state. Texts come from Lang.Text keys and colours from Colour. detailView
 * adds headings, error details and time estimates.
 */
using System;

namespace SharedCode.Entity {
    public class ReceiptEntity : BaseEntity {

        #region Properties
        public long ID { get; set; }
        public long PID { get; set; }
        /// <summary>
        /// Each link is nullable, so a receipt can belong to a report, an expense, a trip or none
        /// of them.
        /// </summary>
        public long? ReportID { get; set; }
        public long? UserID { get; set; }
        public long? ExpenseID { get; set; }
        public long? TravelID { get; set; }

        public string FolderName { get; set; }

        public decimal Total { get; set; }
        public decimal Tax1 { get; set; }
        public decimal Tax2 { get; set; }

        public string Filename { get; set; }
        public string Extension { get; set; }
        public string mime { get; set; }

        public string Vendor { get; set; }
        public DateTime? DateIncurred { get; set; }
        public string ProcessingError { get; set; }
        public bool Processed { get; set; }
        public string MetadataError { get; set; }
        public DateTime? MetadataRequested { get; set; } //maps to 251's userReceipt.rrRequested

        //maps to 251's userReceipt.rrProcessed -- null - don't process, false - submitted, true - results received
        public bool? MetadataProcessed { get; set; } 

        //null - user not authorized to reread, false - needs authorization,
        //true - reread effectively over
        public bool? MetadataRereadProcessed { get; set; }

        //maps to 251's userReceipt.rrRereadRequested
        public DateTime? MetadataRereadRequested { get; set; } 

        public long ImageHeight { get; set; }
        public long ImageWidth { get; set; }
        public long Rotation { get; set; }
        public bool PasswordRequired { get; set; }

        //rather than using hard-coded values, use variables in constants.cs instead, i.e., Full.
        public long Filesize_Full { get; set; }

        public long Filesize_Med { get; set; }
        public long Filesize_Thumb { get; set; }
        /// <summary>
        /// When this is set, GetStatus shows only the deletion countdown and ignores every
        /// processing state.
        /// </summary>
        public DateTime? FlaggedForDeletion { get; set; }

        //From 251 (userExpenses.ueReaderJSON)
        public long? ReceiptReaderETA { get; set; }

        public float ImageHeightThumb { get; set; }
        public float  ImageWidthThumb { get; set; }

        public string URL_Scale1 { get; set; }
        public string URL_Scale2 { get; set; }

        /// <summary>
        /// True for mime types that start with "text/route". mime must be set before this is read,
        /// because StartsWith is called on it directly.
        /// </summary>
        public bool IsRoute { get { return mime.StartsWith("text/route"); } }

        public Boolean ShowVerifyMatch { get; set; }
        public bool UnSaved { get; set; }
        public int UploadStatus { get; set; }
        public string ImageTempPath { get; set; }
        public byte[] UploadImage { get; set; }
        public RouteFileEntity route { get; set; }
        #endregion

        //derived property=
        public (String, EPColor) GetStatus(bool detailView = true)
        {


            string strOut = "";
            // Red is the fallback colour; branches that set only the text keep it.
            EPColor color = Colour.Red;

            if (FlaggedForDeletion != null)
            {
                // Counts hours since flagging and rounds up. For example, 30 minutes gives 1, so
                // the first text shows. 25 hours is more than 24, so it shows as days: 25/24
                // rounds up to 2.
                int totalHours = (int)Math.Ceiling((DateTime.UtcNow - FlaggedForDeletion.Value).TotalHours);

                if (totalHours <= 1)
                {
                    strOut = Lang.Text("m_437");
                }
                else if (totalHours <= 24)
                {
                    strOut = Lang.Text("m_438", totalHours.ToString());
                }
                else
                {
                    strOut = Lang.Text("m_439", ((int)Math.Ceiling((double)totalHours / 24)).ToString());
                }

                color = Colour.C_5CBDFF;

            }
            else if (this.Processed)
            {
                //(new) chk metadata first if exists -- running, error, or timeout
                if (this.MetadataProcessed != null)
                {
                    // Reading finished or failed. A pending reread (false) comes first; otherwise
                    // any error text is shown. A finished read with no error and no pending reread
                    // leaves the text empty and the colour red.
                    if ((bool)this.MetadataProcessed ||
                        !string.IsNullOrEmpty(this.MetadataError))
                    {
                        if (this.MetadataRereadProcessed == false)
                         {
                            strOut = Lang.Text("m_048"); //repairing
                            color = Colour.C_5CBDFF;
                        }
                        else if (!string.IsNullOrEmpty(this.MetadataError)) //mp251 was blank, then we're using an old message
                        {
                            strOut = detailView ? Lang.Text("m_217") + ":\r\n" + this.MetadataError : this.MetadataError;
                        }
                    }
                    else if (string.IsNullOrEmpty(this.MetadataError))
                    {
                        // Reading is still running with no error; an estimate is shown only when
                        // the reader supplied one.
                        if (this.ReceiptReaderETA != null)
                        {
                            int eta;

                            if (this.MetadataRequested != null) //for highly accurate eta's
                            {
                                // Remaining minutes are (ETA seconds − seconds since the request)
                                // / 60, rounded up. For example, ETA 300 s requested 90 s ago
                                // gives ceil(210/60) = 4. The result can be zero or negative once
                                // the estimate has passed.
                                eta = (int)Math.Ceiling(((double)(ReceiptReaderETA) - (DateTime.UtcNow - (DateTime)this.MetadataRequested).TotalSeconds) / 60); //time elapsed
                            }
                            else
                            {
                                // Without a request time the full estimate is used, e.g. 150 s
                                // gives ceil(2.5) = 3.
                                eta = (int)Math.Ceiling((double)(ReceiptReaderETA / 60f));
                            }

                            strOut = detailView ? Lang.Text("m_218") + "\r\n" + Lang.Text("m_436", eta.ToString()) : Lang.Text("m_218"); //processing
                            // The detail view picks the colour from the estimate through
                            // Colour.GetETAColor; the list view uses the processing colour.
                            color = detailView ? Colour.GetETAColor(eta) : Colour.C_5CBDFF;
                        }
                        else
                        {
                            strOut = Lang.Text("m_218"); //processing
                            color = Colour.C_5CBDFF;
                        }
                    }
                    else
                    {
                        strOut = detailView ? Lang.Text("m_217") + ":\r\n" + this.MetadataError : this.MetadataError; //OCR error
                    }
                }
                else if (!string.IsNullOrEmpty(this.MetadataError)) //10.2.15 if MetadataProcessed is null, there was bad input and won't be processed
                {
                    // When MetadataProcessed is null and there is no error, nothing matches, so
                    // the text stays empty.
                    strOut = detailView ? Lang.Text("m_217") + ":\r\n" + this.MetadataError : this.MetadataError; //OCR error
                }
            }
            else if (string.IsNullOrEmpty(this.ProcessingError)) //null or ""
            {
                // An empty ProcessingError counts the same as null, so the unprocessed file shows
                // as in progress.
                strOut = Lang.Text("m_208"); //processing
                color = Colour.C_5CBDFF;
            }
            else
            {
                // The list view shows only a generic error text; the detail view adds the stored
                // error under a heading.
                strOut = detailView ? Lang.Text("m_209") + ":\r\n" + this.ProcessingError : Lang.Text("m_112"); //error
            }

            return (strOut, color);
        }
    }
}
