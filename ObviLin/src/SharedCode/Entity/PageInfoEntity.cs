/*
 * Tracks paging for a list request: start offset, page size and number, plus counts that a
 * response fills in. Callers advance with SetNextPageStart. HasMore checks for another page by
 * comparing TotalItems with LastItem, and HasMorePage by comparing ReturnSize with PageLength.
 */
using System;

namespace SharedCode.Entity {
    public class PageInfoEntity : BaseEntity {
        #region entity properties
        public long TotalRows { get; set; }
        public String PageRequestID { get; set; }
        public String SearchString { get; set; }

        public long PageStart { get; set; }
        public bool Paged { get; set; }
        public int PageLength { get; set; }
        public int PageNumber { get; set; }
        public int FirstItem { get; set; }
        public int LastItem { get; set; }
        public int TotalItems { get; set; }

        #region non-entity data properties
        public int ReturnSize { get; set; }
        #endregion
        #endregion
        public PageInfoEntity() {
            Paged = true;
            PageLength = Constant.DefaultPageLength;
            PageStart = 0;
            PageNumber = 1;
        }
        /// <summary>
        /// These defaults apply only when an argument is passed; a call with no arguments picks the
        /// parameterless constructor, which uses Constant.DefaultPageLength.
        /// </summary>
        public PageInfoEntity(bool paged = true, int pageLength = 20) {
            Paged = paged;
            PageLength = pageLength;
            PageStart = 0;
            PageNumber = 1;
        }
        /// <summary>
        /// Advances one page, e.g. start 0, length 20, page 1 becomes start 20, page 2.
        /// </summary>
        public void SetNextPageStart() {
            this.PageStart += this.PageLength;
            this.PageNumber++;
        }

        public bool HasMore() {
            return this.TotalItems > this.LastItem;
        }

        public bool HasMorePage() {
            // A full page means more rows may follow; a short page ends paging.
            return this.ReturnSize == this.PageLength;
        }
    }
}
