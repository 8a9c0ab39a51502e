// Stands in for the receipt reader, an outside service that cannot be had here: it reads nothing, so reading and re-reading finish at once and the fields it cannot read (date, vendor, total, taxes) stay empty.
using System;
using System.Data;

namespace ObviLin.Server
{
    static class ReceiptReader
    {
        /// <summary>
        /// Reads an uploaded picture when the owner's company has receipt recognition on.
        /// </summary>
        public static void Read(Store store, DataRow file)
        {
            if (!file.Field<string>("mime").StartsWith("image/") || !store.CompanyOf(store.UserByID(file.Field<long>("UserID"))).Field<bool>("ImagingRecognitionEnabled"))
                return;
            file["MetadataRequested"] = DateTime.UtcNow;
            file["MetadataProcessed"] = true;
        }

        /// <summary>
        /// Looks again at a receipt sent back by the user.
        /// </summary>
        public static void Reread(DataRow file)
        {
            file["MetadataRereadProcessed"] = true;
        }
    }
}
