namespace DorvaTix.Lab.Plots
{
	using System;
	using System.CodeDom;
	using System.Reflection;

	public partial class SurfacePlot
	{
		/// <summary>
		/// Namespace of the classes generated from the plots' formulas.
		/// </summary>
		private const string GeneratedNamespace = "DorvaTix.Lab.Plots.Code";

		/// <summary>
		/// Links the axes and every plot to this chart: the x axis runs along the bottom, the y
		/// axis (Horizontal: its grid lines run across) along the left. Runs in the constructor and
		/// again after loading, when the deserialized plots have no chart yet and the axis limits
		/// and window size are those of the file.
		/// </summary>
		internal void LinkAxesAndPlots()
		{
			xAxis.orientation = AxisOrientation.Vertical;
			xAxis.SetName("X");
			xAxis.isInitialized = true;
			yAxis.orientation = AxisOrientation.Horizontal;
			yAxis.SetName("Y");
			yAxis.isInitialized = true;
			background.Chart = this;
			foreach(Plot2DBase plot in Plots)
			{
				plot.Chart = this;
			}
			// Until the window lays the chart out, the plot area is the one of the saved window
			// size, so the axes have marks and a render has a size.
			SetPlotArea(area.GetInnerBounds(new System.Drawing.Rectangle(System.Drawing.Point.Empty, area.Size)));
		}

		/// <summary>
		/// Fills a new plot group: a y = f(x) plot, an x(t), y(t) plot and a polar r = f(t) plot,
		/// all hidden until they are switched on (Plot Manager) and given their formulas.
		/// </summary>
		public void InitializeNew()
		{
			FXPlot fx = new FXPlot();
			fx.Title = "f(x)";
			fx.Visible = false;
			AddPlot(fx);
			XYTPlot xyt = new XYTPlot();
			xyt.Title = "x(t), y(t)";
			xyt.TFirst = 0;
			xyt.TLast = (float)(2 * Math.PI);
			xyt.TStep = (float)(Math.PI / 90);
			xyt.Visible = false;
			AddPlot(xyt);
			PolarPlot polar = new PolarPlot();
			polar.Title = "r(t)";
			polar.Visible = false;
			AddPlot(polar);
		}

		/// <summary>
		/// Gives every plot with formulas the owner compiled for it (class PlotOwner_i for the
		/// plot at index i, SurfacePlotOwner for the background), then applies the stored
		/// parameter values to the new owners.
		/// </summary>
		public void LoadCompiledCode(Assembly assembly)
		{
			for(int i = 0; i < Plots.Count; i ++)
			{
				Plot2DBase plot = (Plot2DBase)Plots[i];
				if(plot.Programmable)
				{
					plot.SetFunctionOwner(CreateOwner(assembly, OwnerKeyPrefix + i));
				}
			}
			if(background.Visible)
			{
				background.SetFunctionOwner(CreateOwner(assembly, OwnerKey));
			}
			RetrieveParameters();
		}

		/// <summary>
		/// Drops the compiled owners and builds new ones from the current formulas with the
		/// document's build options; a failed build leaves the plots without owners, so they are
		/// not drawn, and its errors in BuildOptions.Errors.
		/// </summary>
		public void ClearCompiledCode()
		{
			CodeCompileUnit unit = new CodeCompileUnit();
			CodeNamespace ns = new CodeNamespace(GeneratedNamespace);
			ns.Imports.Add(new CodeNamespaceImport("System"));
			unit.Namespaces.Add(ns);
			bool any = false;
			for(int i = 0; i < Plots.Count; i ++)
			{
				Plot2DBase plot = (Plot2DBase)Plots[i];
				if(plot.Programmable)
				{
					// The values set on the old owner are kept for the new one.
					plot.LoadParameters();
					ns.Types.Add(GenerateOwner(plot, OwnerKeyPrefix + i));
					any = true;
				}
			}
			if(background.Visible)
			{
				background.LoadParameters();
				ns.Types.Add(GenerateOwner(background, OwnerKey));
				any = true;
			}
			if(any)
			{
				Assembly assembly = BuildOptions.Compile(unit);
				if(assembly != null)
				{
					LoadCompiledCode(assembly);
				}
			}
		}

		/// <summary>
		/// The plot's class, with its Initializer code as the constructor body.
		/// </summary>
		private static CodeTypeDeclaration GenerateOwner(Plot2DGeneric plot, string name)
		{
			CodeTypeDeclaration ctd = new CodeTypeDeclaration(name);
			plot.GenerateClass(ctd);
			CodeConstructor ctor = new CodeConstructor();
			ctor.Attributes = MemberAttributes.Public;
			ctor.Statements.Add(new CodeSnippetStatement(plot.Initializer));
			ctd.Members.Add(ctor);
			return ctd;
		}

		private static IBatchCommands CreateOwner(Assembly assembly, string name)
		{
			Type type = assembly.GetType(GeneratedNamespace + "." + name);
			return type != null ? Activator.CreateInstance(type) as IBatchCommands : null;
		}

		/// <summary>
		/// Before saving, the parameter values are read back from the owners.
		/// </summary>
		protected override void PersistParameters()
		{
			background.LoadParameters();
			foreach(Plot2DBase plot in Plots)
			{
				plot.LoadParameters();
			}
		}
	}
}
