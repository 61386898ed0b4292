using System;
using System.ComponentModel;
using System.Diagnostics;

namespace TELTATRO.CoreKit
{
	#region ExecContext

	/// <summary>
	/// What a controller or dialog keeps about its run: the last exception caught and a log,
	/// written to the Trace listeners.
	/// </summary>
	public class ExecContext
	{
		public Exception LastException { get; set; }

		public void LogException( string format, params object[] args )
		{
			Trace.TraceError( Format( format, args ) );
		}

		public void LogStandard( string format, params object[] args )
		{
			Trace.TraceInformation( Format( format, args ) );
		}

		/// <summary>Without arguments the text is logged as given, braces and all.</summary>
		private static string Format( string format, object[] args )
		{
			return args == null || args.Length == 0 ? format : string.Format( format, args );
		}
	}

	#endregion ExecContext

	#region Controller

	/// <summary>
	/// Base of the controllers: an execution context and property change notification, so a host
	/// can bind to the controller's properties.
	/// </summary>
	public class Controller : INotifyPropertyChanged
	{
		#region Fields

		private readonly ExecContext mExecContext = new ExecContext();

		#endregion Fields

		public event PropertyChangedEventHandler PropertyChanged;

		public ExecContext ExecContext
		{
			get { return mExecContext; }
		}

		protected virtual void OnPropertyChanged( string propertyName )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}
	}

	#endregion Controller
}
