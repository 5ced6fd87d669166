using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Workbench.Lab
{
	/// <summary>
	/// Holds the application's components (tool panes, dialogs) and offers them the
	/// application services, such as the <see cref="System.Windows.Forms.AmbientProperties"/>.
	/// </summary>
	internal class ServiceHostContainer : Container
	{
		private ServiceContainer services = new ServiceContainer();

		/// <summary>
		/// Gets the services offered to the contained components.
		/// </summary>
		internal ServiceContainer Services
		{
			get { return services; }
		}

		protected override object GetService(Type service)
		{
			object result = services.GetService(service);
			return result != null ? result : base.GetService(service);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				services.Dispose();
			base.Dispose(disposing);
		}
	}
}
