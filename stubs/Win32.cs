// Stand-in for kernel32's GetVolumeInformation, which Mono lacks. On Windows it calls kernel32.
// Elsewhere it reads the volume from this machine: the serial number is the first four bytes of
// the SHA-256 hash of the machine's id (/etc/machine-id), the device mounted at the root path
// (/proc/mounts) and the root path itself; the names come from DriveInfo.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace TELTATRO.CoreKit
{
	public static class Win32
	{
		#region Fields

		private static readonly string[] smMachineIdFiles = { "/etc/machine-id", "/var/lib/dbus/machine-id" };

		#endregion Fields

		/// <returns>true when the volume was found and is ready.</returns>
		public static bool GetVolumeInformation( string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
												 ref uint volumeSerialNumber, ref uint maximumComponentLength, ref uint fileSystemFlags,
												 StringBuilder fileSystemNameBuffer, int fileSystemNameSize )
		{
			if ( Environment.OSVersion.Platform == PlatformID.Win32NT )
				return GetVolumeInformationW( rootPathName, volumeNameBuffer, volumeNameSize, ref volumeSerialNumber,
											  ref maximumComponentLength, ref fileSystemFlags, fileSystemNameBuffer, fileSystemNameSize );

			DriveInfo drive = new DriveInfo( rootPathName );
			if ( !drive.IsReady )
				return false;

			string machineId = smMachineIdFiles.Where( File.Exists ).Select( f => File.ReadAllText( f ).Trim() ).FirstOrDefault();
			string device = File.Exists( "/proc/mounts" )
				? File.ReadLines( "/proc/mounts" ).Select( l => l.Split( ' ' ) )
					  .Where( f => f.Length > 1 && f[1] == drive.RootDirectory.FullName ).Select( f => f[0] ).LastOrDefault()
				: null;

			using ( SHA256 sha = SHA256.Create() )
			{
				byte[] hash = sha.ComputeHash( Encoding.UTF8.GetBytes( string.Join( "|", machineId, device, drive.RootDirectory.FullName ) ) );
				volumeSerialNumber = BitConverter.ToUInt32( hash, 0 );
			}
			maximumComponentLength = 255;
			Fill( volumeNameBuffer, volumeNameSize, drive.VolumeLabel );
			Fill( fileSystemNameBuffer, fileSystemNameSize, drive.DriveFormat );
			return true;
		}

		/// <summary>Writes at most size - 1 characters, as the native call does.</summary>
		private static void Fill( StringBuilder buffer, int size, string text )
		{
			if ( buffer == null || size <= 0 )
				return;
			buffer.Clear();
			buffer.Append( text, 0, Math.Min( text.Length, size - 1 ) );
		}

		[DllImport( "kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetVolumeInformationW" )]
		private static extern bool GetVolumeInformationW( string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
														  ref uint volumeSerialNumber, ref uint maximumComponentLength, ref uint fileSystemFlags,
														  StringBuilder fileSystemNameBuffer, int fileSystemNameSize );
	}
}
