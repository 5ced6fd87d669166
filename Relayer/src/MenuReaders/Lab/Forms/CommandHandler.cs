/*
 * Loads a command set from XML and bitmap resources named after the runtime type's full name, so
 * each derived handler embeds its own pair of resources. The XML is read first. Only when it
 * yields a CommandSet is the bitmap strip added to the shared image list, its start index stored
 * on the set, the set initialized, and its CommandInvoked event routed to the overridable
 * CommandExecute. Derived classes override CommandExecute and OnAttachWindow, and look commands up
 * by index or by name.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.ComponentModel;
using Workbench.Lab;


namespace MenuReaders.Lab.Forms {
    public class CommandHandler : Component {
        public CommandHandler() {
            Type type = GetType();
            // GetType returns the most derived type, so a subclass reads resources named after
            // itself, not after CommandHandler.
            using (Stream cmdStream = ObjectStorage.GetResourceStream(type, type.FullName + @".xml")) {
                if ((cmdStream != null)) {
                    commandSet = ObjectStorage.ReadXmlStream(cmdStream, new CommandSetSerializer()) as CommandSet;
                }
            }
            if ((commandSet != null)) {
                using (Stream imgStream = ObjectStorage.GetResourceStream(type, type.FullName + @".bmp")) {
                    if ((imgStream != null)) {
                        using (Bitmap bitmap = new Bitmap(imgStream)) {
                            // The strip's position in the shared list is stored on the set before
                            // Initialize is called.
                            commandSet.imageOffset = ImageRegistry.AddImageStrip(bitmap);
                        }
                    }
                }
                commandSet.Initialize();
                commandSet.CommandInvoked += OnCommandInvoked;
            }
        }
        private void OnCommandInvoked(object sender, CommandEventArgs e) {
            this.CommandExecute(e);
        }
        #region Overrides

        protected virtual void CommandExecute(CommandEventArgs e) {
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Needs the XML resource to have been loaded, because commandSet stays null otherwise.
        /// </summary>
        protected ActionItem GetCommand(int index) {
            return commandSet.Commands[index];
        }

        protected ActionItem GetCommand(string name) {
            return commandSet.GetCommandByName(name);
        }

        public CommandSet CommandSet {
            get {
                return commandSet;
            }
        }
        #endregion

        #region Internal

        internal void AttachWindow(Workbench.Lab.ToolPanes.ToolPane window) {
            this.OnAttachWindow(window);
        }

        protected virtual void OnAttachWindow(Workbench.Lab.ToolPanes.ToolPane window) {
        }
        #endregion

        #region Fields
        private CommandSet commandSet;
        #endregion
    }

}
