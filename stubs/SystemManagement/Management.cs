// Stand-in for WMI (System.Management) on Windows, as WindowsPrinter uses it: a printer's
// "win32_printer.DeviceId='<name>'" PrinterStatus, the "SELECT * FROM Win32_PrintJob" queue with
// each job's Document name, and deleting a job. It answers from the local CUPS server through
// libcups (printer-state, the active jobs and their job-name, cupsCancelJob).
// Mono's PrintDocument does not pass its DocumentName on to CUPS (its jobs are all "Untitled"), so
// a job of WindowsPrinter is never found here by its name.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
	/// <summary>One property of a WMI object.</summary>
	public class PropertyData
	{
		internal PropertyData( object value )
		{
			Value = value;
		}

		/// <summary>The property's value.</summary>
		public object Value { get; private set; }
	}

	/// <summary>The properties of a WMI object, by name (ignoring case, as WMI does).</summary>
	public class PropertyDataCollection
	{
		private readonly Dictionary<string, PropertyData> properties_ = new Dictionary<string, PropertyData>( StringComparer.OrdinalIgnoreCase );

		internal void Add( string name, object value )
		{
			properties_[ name ] = new PropertyData( value );
		}

		/// <summary>The named property; an unknown name throws, like WMI's "Not found".</summary>
		public PropertyData this[ string propertyName ]
		{
			get
			{
				PropertyData data;
				if ( !properties_.TryGetValue( propertyName, out data ) )
				{
					throw new ArgumentException( "Not found", "propertyName" );
				}
				return data;
			}
		}
	}

	/// <summary>A WMI object: its properties.</summary>
	public class ManagementBaseObject : IDisposable
	{
		private readonly PropertyDataCollection properties_ = new PropertyDataCollection();

		/// <summary>The object's properties.</summary>
		public PropertyDataCollection Properties
		{
			get { return properties_; }
		}

		/// <summary>Nothing is held.</summary>
		public void Dispose()
		{
		}
	}

	/// <summary>A Win32_Printer bound by its path, or one Win32_PrintJob of a query.</summary>
	public class ManagementObject : ManagementBaseObject
	{
		private readonly string path_;
		private readonly string jobPrinter_;
		private readonly int    jobId_;

		/// <summary>An object to bind with Get(); only "win32_printer.DeviceId='&lt;name&gt;'" is known.</summary>
		public ManagementObject( string path )
		{
			path_ = path;
		}

		internal ManagementObject( string printer, int jobId, string document )
		{
			jobPrinter_ = printer;
			jobId_ = jobId;
			Properties.Add( "Document", document );
		}

		/// <summary>
		/// Reads the PrinterStatus of the printer the path names from CUPS: printer-state idle 3 and
		/// processing 4 are Idle 3 and Printing 4, stopped 5 is Stopped Printing 6.
		/// </summary>
		public void Get()
		{
			Match match = Regex.Match( path_ ?? string.Empty, @"^win32_printer\.DeviceId='((?:[^'\\]|\\.)*)'$", RegexOptions.IgnoreCase );
			if ( !match.Success )
			{
				throw new NotSupportedException( "Only win32_printer.DeviceId='<name>' is known: " + path_ );
			}
			string name = Regex.Replace( match.Groups[ 1 ].Value, @"\\(.)", "$1" );

			int state = Cups.GetPrinterState( name );
			Properties.Add( "PrinterStatus", (ushort)( state == 3 || state == 4 ? state : state == 5 ? 6 : 2 ) );
		}

		/// <summary>Deletes the print job (cancels it in CUPS).</summary>
		public void Delete()
		{
			if ( jobPrinter_ == null )
			{
				throw new NotSupportedException( "Only a print job can be deleted." );
			}
			Cups.CancelJob( jobPrinter_, jobId_ );
		}
	}

	/// <summary>Runs a WQL query; only "SELECT * FROM Win32_PrintJob" is known.</summary>
	public class ManagementObjectSearcher : IDisposable
	{
		private readonly string query_;

		/// <summary>A searcher for the query.</summary>
		public ManagementObjectSearcher( string queryString )
		{
			query_ = queryString;
		}

		/// <summary>The print jobs not yet completed, canceled or aborted, of every printer and user.</summary>
		public ManagementObjectCollection Get()
		{
			if ( !Regex.IsMatch( query_ ?? string.Empty, @"^\s*SELECT\s+\*\s+FROM\s+Win32_PrintJob\s*$", RegexOptions.IgnoreCase ) )
			{
				throw new NotSupportedException( "Only SELECT * FROM Win32_PrintJob is known: " + query_ );
			}
			return new ManagementObjectCollection( Cups.GetActiveJobs() );
		}

		/// <summary>Nothing is held.</summary>
		public void Dispose()
		{
		}
	}

	/// <summary>The objects a query returned.</summary>
	public class ManagementObjectCollection : IDisposable
	{
		private readonly List<ManagementObject> objects_;

		internal ManagementObjectCollection( List<ManagementObject> objects )
		{
			objects_ = objects;
		}

		/// <summary>The number of objects.</summary>
		public int Count
		{
			get { return objects_.Count; }
		}

		/// <summary>Walks the objects.</summary>
		public ManagementObjectEnumerator GetEnumerator()
		{
			return new ManagementObjectEnumerator( objects_.GetEnumerator() );
		}

		/// <summary>Nothing is held.</summary>
		public void Dispose()
		{
		}

		/// <summary>Walks a query's objects.</summary>
		public class ManagementObjectEnumerator : IDisposable
		{
			private List<ManagementObject>.Enumerator enumerator_;

			internal ManagementObjectEnumerator( List<ManagementObject>.Enumerator enumerator )
			{
				enumerator_ = enumerator;
			}

			/// <summary>The current object.</summary>
			public ManagementBaseObject Current
			{
				get { return enumerator_.Current; }
			}

			/// <summary>Moves to the next object.</summary>
			public bool MoveNext()
			{
				return enumerator_.MoveNext();
			}

			/// <summary>Nothing is held.</summary>
			public void Dispose()
			{
			}
		}
	}

	/// <summary>The calls into libcups (mapped to libcups.so.2 by Mono's config, as for System.Drawing).</summary>
	internal static class Cups
	{
		[StructLayout( LayoutKind.Sequential )]
		private struct cups_dest_t
		{
			public IntPtr name, instance;
			public int    is_default, num_options;
			public IntPtr options;
		}

		[StructLayout( LayoutKind.Sequential )]
		private struct cups_job_t
		{
			public int    id;
			public IntPtr dest, title, user, format;
			public int    state, size, priority;
			public IntPtr completed_time, creation_time, processing_time;
		}

		[DllImport( "libcups" )]
		private static extern IntPtr cupsGetNamedDest( IntPtr http, string name, string instance );
		[DllImport( "libcups" )]
		private static extern IntPtr cupsGetOption( string name, int num_options, IntPtr options );
		[DllImport( "libcups" )]
		private static extern void cupsFreeDests( int num_dests, IntPtr dests );
		[DllImport( "libcups" )]
		private static extern int cupsGetJobs( out IntPtr jobs, string name, int myjobs, int whichjobs );
		[DllImport( "libcups" )]
		private static extern void cupsFreeJobs( int num_jobs, IntPtr jobs );
		[DllImport( "libcups" )]
		private static extern int cupsCancelJob( string name, int job_id );
		[DllImport( "libcups" )]
		private static extern IntPtr cupsLastErrorString();

		/// <summary>The printer's IPP printer-state: 3 idle, 4 processing, 5 stopped.</summary>
		internal static int GetPrinterState( string name )
		{
			IntPtr dest = cupsGetNamedDest( IntPtr.Zero, name, null );
			if ( dest == IntPtr.Zero )
			{
				throw new InvalidOperationException( "Not found: printer '" + name + "' - " + LastError() );
			}
			try
			{
				cups_dest_t d = (cups_dest_t)Marshal.PtrToStructure( dest, typeof( cups_dest_t ) );
				string state = Marshal.PtrToStringAnsi( cupsGetOption( "printer-state", d.num_options, d.options ) );
				return state == null ? 0 : int.Parse( state );
			}
			finally
			{
				cupsFreeDests( 1, dest );
			}
		}

		/// <summary>The active jobs (pending, held, processing, stopped) as Win32_PrintJob objects.</summary>
		internal static List<ManagementObject> GetActiveJobs()
		{
			IntPtr jobs;
			int count = cupsGetJobs( out jobs, null, 0, 0 );
			if ( count < 0 )
			{
				throw new InvalidOperationException( "Cannot list print jobs - " + LastError() );
			}
			List<ManagementObject> result = new List<ManagementObject>();
			try
			{
				int size = Marshal.SizeOf( typeof( cups_job_t ) );
				for ( int i = 0; i < count; i++ )
				{
					cups_job_t job = (cups_job_t)Marshal.PtrToStructure( new IntPtr( jobs.ToInt64() + i * size ), typeof( cups_job_t ) );
					result.Add( new ManagementObject( Marshal.PtrToStringAnsi( job.dest ), job.id, Marshal.PtrToStringAnsi( job.title ) ) );
				}
			}
			finally
			{
				cupsFreeJobs( count, jobs );
			}
			return result;
		}

		/// <summary>Cancels the job, as deleting a Win32_PrintJob does.</summary>
		internal static void CancelJob( string printer, int jobId )
		{
			if ( cupsCancelJob( printer, jobId ) == 0 )
			{
				throw new InvalidOperationException( "Cannot delete print job " + jobId + " - " + LastError() );
			}
		}

		private static string LastError()
		{
			return Marshal.PtrToStringAnsi( cupsLastErrorString() );
		}
	}
}
