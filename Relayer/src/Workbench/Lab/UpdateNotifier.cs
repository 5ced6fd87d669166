/*
 * Exposes one static Updated event for the whole application. RaiseUpdated, reachable only within
 * the assembly, calls every subscriber with the given sender and empty arguments. A private
 * constructor prevents instances.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
namespace Workbench.Lab {
    using MenuReaders.Lab.Forms;
    /// <summary>
    /// Broadcasts an application wide update notification.
    /// </summary>
    public sealed class UpdateNotifier {
        static EventHandler updated;
        private UpdateNotifier() {}
        public static event EventHandler Updated {
            add {
                updated+=value;
            }
            remove {
                updated-=value;
            }
        }
        internal static void RaiseUpdated(object sender) {
            if(updated!=null) updated(sender,EventArgs.Empty);
        }
    }
}
