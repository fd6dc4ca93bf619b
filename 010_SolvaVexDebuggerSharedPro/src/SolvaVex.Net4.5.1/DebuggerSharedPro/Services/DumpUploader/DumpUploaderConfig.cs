/*
 * Holds the dump uploader's application-scoped settings: two folder names, five file extensions
 * and three server API paths. Each property reads the settings indexer under its own name and
 * falls back to its DefaultSettingValue when the configuration has no entry. Application scope
 * makes every value read-only at run time.
 */
using System.Diagnostics;

namespace SolvaVex.DebuggerSharedPro.Services.DumpUploader
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
	internal sealed class DumpUploaderConfig : global::System.Configuration.ApplicationSettingsBase
	{
		/// <summary>
		/// Default hands out a single wrapper made by SettingsBase.Synchronized. Code that
		/// constructs its own instance, as DumpUploaderService does, gets an instance without that
		/// wrapper.
		/// </summary>
		private static DumpUploaderConfig defaultInstance = ((DumpUploaderConfig)(global::System.Configuration.SettingsBase.Synchronized(new DumpUploaderConfig())));

		public static DumpUploaderConfig Default => defaultInstance;

		/// <summary>
		/// The folder names are relative. The service joins each one onto Consts.TempFolder, so the
		/// default pool becomes TempFolder\Upload\Pool.
		/// </summary>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		[global::System.Configuration.DefaultSettingValueAttribute("Upload\\Pool")]
		public string PoolFolder => ((string)(this["PoolFolder"]));

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		[global::System.Configuration.DefaultSettingValueAttribute("Upload\\Signatures")]
		public string SignatureFolder => ((string)(this["SignatureFolder"]));

		/// <summary>
		/// The extensions carry no leading dot; callers add it, e.g. "a.dmp" becomes
		/// "a.dmp.metadata". This one is handed to FileUploader.TryCreate and is also skipped by
		/// the pool scan.
		/// </summary>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		[global::System.Configuration.DefaultSettingValueAttribute("uploadblock")]
		public string UploadBlockInfoExtension => ((string)(this["UploadBlockInfoExtension"]));

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		[global::System.Configuration.DefaultSettingValueAttribute("metadata")]
		public string MetadataFileExtension => ((string)(this["MetadataFileExtension"]));

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		[global::System.Configuration.DefaultSettingValueAttribute("signature")]
		public string SignatureFileExtension => ((string)(this["SignatureFileExtension"]));

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		[global::System.Configuration.DefaultSettingValueAttribute("delta")]
		public string DeltaFileExtension => ((string)(this["DeltaFileExtension"]));

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		[global::System.Configuration.DefaultSettingValueAttribute("zip")]
		public string ZippedFileExtension => ((string)(this["ZippedFileExtension"]));

		/// <summary>
		/// The API paths are relative. Callers prefix the cloud debugger server base and a "/" and
		/// then append their own query string.
		/// </summary>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		[global::System.Configuration.DefaultSettingValueAttribute("api/uploadsnapshot/sas")]
		public string GetSnapshotUploadUrl => ((string)(this["GetSnapshotUploadUrl"]));

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		[global::System.Configuration.DefaultSettingValueAttribute("api/debugsession/updatesnapshot")]
		public string PostSnapshotInfoUrl => ((string)(this["PostSnapshotInfoUrl"]));

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		[global::System.Configuration.DefaultSettingValueAttribute("api/uploadsnapshot/dumpexists")]
		public string UploadedDumpExistsUrl => ((string)(this["UploadedDumpExistsUrl"]));
	}
}
