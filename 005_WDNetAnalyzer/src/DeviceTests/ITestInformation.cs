/*
 * Declares the settings and device details a test receives through Execute and RunPrerequisite.
 * These include the device's network identity, file paths, share and folder names, timeouts,
 * credentials, performance and ping parameters, and a Logger and an Orion instance. Most members
 * are settable. DestinationFilepath, DestinationFilepath2, ShareWasMapped and MappedDrive have
 * only getters, so an implementing class must produce those values itself rather than have callers
 * assign them.
 */
using TelroRel;
using MiveTro;

namespace WDNetAnalyzer.DeviceTests
{
	public interface ITestInformation
	{
		string IpAddress { get; set; }
		string HostName { get; set; }
		string SerialNumber { get; set; }
		string SampleVideoFilepath { get; set; }
		string DestinationFilename { get; set; }
		string DestinationFilepath { get; }
		string DestinationFilepath2 { get; }
		string PublicShareDirectory { get; set; }
		string TwonkyDlnaFolder1 { get; set; }
		string TwonkyDlnaFolder2 { get; set; }
		string AccessDlnaFolder1 { get; set; }
		string AccessDlnaFolder2 { get; set; }
		string SampleVideoTitle { get; set; }
		int MediaServerFinderTimeout { get; set; }
		int MediaServerIndexerTimeout { get; set; }
		int ScanFileTimeout { get; set; }
		int RenameDeviceTimeout { get; set; }
		bool ShareWasMapped { get; }
		string MappedDrive { get; }
		string ScanXmlPath { get; set; }
		string AuthenticationCode { get; set; }
		string DeviceModelName { get; set; }
		string AppFolder { get; set; }
		Logger Logger { get; set; }
		string AdminUserName { get; set; }
		string Password { get; set; }
		Orion Orion { get; set; }
		string PerformanceFilename { get; set; }
		int PerformanceLargeFileChunkSize { get; set; }
		int PerformanceCopyMilliseconds { get; set; }
		int PerformanceSmallFileSize { get; set; }
		int PingCount { get; set; }
		int PingTimeout { get; set; }
		int PingBufferSize { get; set; }
		bool CanFragmentPing { get; set; }
	}
}
