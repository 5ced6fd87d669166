using System;
using System.Collections;
namespace DocumentEditing {
    using Workbench.Lab;
    using Workbench.Lab.ToolPanes;
    /// <summary>
    /// A read-only list of open documents.
    /// </summary>
    public class DocumentCollection:ReadOnlyCollectionBase {
        internal DocumentCollection() {
        }
        /// <summary>
        /// Gets the element at the speficied index.
        /// </summary>
        public DocumentForm this[int index] {
            get {
                return InnerList[index] as DocumentForm;
            }
        }
        internal ArrayList ArrayList {
            get {
                return InnerList;
            }
        }
        /// <summary>
        /// Saves all contained docs.
        /// </summary>
        public void SaveAll() {
            foreach(DocumentForm doc in InnerList) {
                if(doc.CanSave) doc.Save();
            }
        }
        /// <summary>
        /// Returns the open documents that can be saved. If none of the documents contain unsaved changes then
        /// the empty array is returned.
        /// </summary>
        public DocumentForm[] GetSavableItems() {
            int i=0;
            DocumentForm[] docs=new DocumentForm[InnerList.Count];
            foreach(DocumentForm doc in InnerList) {
                // Only documents for which both Modified and CanSave hold are collected, and they keep
                // list order.
                if(doc.Modified && doc.CanSave) {
                    docs[i]=doc;
                    i++;
                }
            }
            // When every document qualifies the full array is returned as is; otherwise it is
            // trimmed to i entries.
            if(i!=InnerList.Count) {
                DocumentForm[] val=new DocumentForm[i];
                Array.Copy(docs,0,val,0,i);
                return val;
            } else {
                return docs;
            }
        }
    }
}
