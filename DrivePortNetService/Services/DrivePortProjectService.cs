/*
 * Holds the current project's metadata in memory and saves it, together with the drive-port state
 * produced by DrivePortService, as JSON files named after the project with a .dpdump extension in
 * the user's home directory. Changing the theme or name, or starting a new project, writes a
 * snapshot immediately. Loading resolves a file name inside the home directory and deserializes
 * it. It then copies the metadata into the existing project object and hands ports and groups to
 * DrivePortService.Restore. TryRestoreProjectSnapshot loads whichever dump was written most
 * recently.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DrivePortNetModel;

namespace DrivePortNetService.Services
{
    public class DrivePortProjectService
    {
        private readonly DrivePortService _drivePortService;
        private readonly ILogger<DrivePortProjectService> _logger;
        /// <summary>
        /// Set in the constructor and replaced only by NewProject, so it is never null.
        /// TryLoadProject changes its fields in place instead of replacing it.
        /// </summary>
        private DrivePortProject _project;

        public Guid ProjectId => _project.ProjectId;
        public string ProjectName => _project.ProjectName;
        public string AppTheme => _project.AppTheme;
        public DateTime CreationDate => _project.CreationDate;

        /// <summary>
        /// Uses HOME on Unix and macOS, and HOMEDRIVE plus HOMEPATH elsewhere. It can be null if
        /// HOME is unset, in which case TryLoadProject falls back to the current directory.
        /// </summary>
        private readonly string _homePath = Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX
            ? Environment.GetEnvironmentVariable("HOME")
            : Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%");

        public DrivePortProjectService(DrivePortService drivePortService, ILogger<DrivePortProjectService> logger)
        {
            _drivePortService = drivePortService;
            _logger = logger;
            _project = CreateEmptyProject();
        }

        /// <summary>
        /// A null or blank name is replaced by the new Guid's string. CreationDate is local time.
        /// </summary>
        private static DrivePortProject CreateEmptyProject(string projectName = null)
        {
            var newId = Guid.NewGuid();
            return new DrivePortProject
            {
                ProjectId = newId,
                CreationDate = DateTime.Now,
                ProjectName = string.IsNullOrWhiteSpace(projectName) ? newId.ToString() : projectName
            };
        }

        /// <summary>
        /// Splits on characters the platform forbids in file names, drops empty pieces, joins the
        /// rest with "_" and trims trailing dots. On Windows, "My:Show?" becomes "My_Show", and
        /// "a//b" becomes "a_b". If nothing remains, a fresh Guid is returned, so each snapshot of
        /// such a project goes to a different file.
        /// </summary>
        private static string ToSafeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return Guid.NewGuid().ToString();
            }

            var invalid = Path.GetInvalidFileNameChars();
            var cleaned = string.Join("_", name.Split(invalid, StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');
            return string.IsNullOrWhiteSpace(cleaned) ? Guid.NewGuid().ToString() : cleaned;
        }

        public void UpdateTheme(string theme)
        {
            _project.AppTheme = theme;
            // Persists at once, so a name or theme change is on disk before the method returns.
            CreateProjectSnapshot();
        }

        public void UpdateProjectName(string name)
        {
            _project.ProjectName = name;
            CreateProjectSnapshot();
        }

        public void NewProject(string projectName)
        {
            _project = CreateEmptyProject(projectName);
            // Wipe in-memory state so the new project starts clean
            _drivePortService.Restore(Array.Empty<DrivePort>(), Array.Empty<Group>());
            CreateProjectSnapshot();
        }

        public void CreateProjectSnapshot()
        {
            // These serializer settings, with ISO dates and nulls written out, match the ones used
            // when reading dumps back.
            var serializer = new JsonSerializer();
            serializer.Converters.Add(new IsoDateTimeConverter());
            serializer.NullValueHandling = NullValueHandling.Include;
            var json = _drivePortService.SerializeStateToJson(serializer, _project);
            var safeName = ToSafeFileName(_project.ProjectName);
            // The file name comes from the project name, so after a rename snapshots go to a new
            // file and the old dump stays in place.
            var filename = Path.Combine(_homePath, $"{safeName}.dpdump");
            var tmp = filename + ".tmp";
            // The JSON is written to a temporary file first, then moved over the target. An
            // interrupted write leaves the previous dump intact instead of a half-written file.
            File.WriteAllText(tmp, json);
            File.Move(tmp, filename, overwrite: true);
        }

        /// <summary>
        /// Lists dumps newest first. Each entry shows the project name stored inside the file, or
        /// the file name without its extension when the file can't be read. ToList reads every file
        /// during this call.
        /// </summary>
        public IEnumerable<(string FileName, string ProjectName, DateTime LastWriteTime)> ListAvailableProjects()
        {
            var dir = new DirectoryInfo(_homePath);
            return dir.GetFiles("*.dpdump")
                .OrderByDescending(f => f.LastWriteTime)
                .Select(f =>
                {
                    var projectName = TryReadProjectName(f) ?? Path.GetFileNameWithoutExtension(f.Name);
                    return (FileName: f.Name, ProjectName: projectName, LastWriteTime: f.LastWriteTime);
                })
                .ToList();
        }

        /// <summary>
        /// Deserializes the whole file just to get the name. Any failure yields null, so one
        /// unreadable dump does not break the listing.
        /// </summary>
        private string TryReadProjectName(FileInfo fi)
        {
            try
            {
                var serializer = new JsonSerializer();
                serializer.Converters.Add(new IsoDateTimeConverter());
                serializer.NullValueHandling = NullValueHandling.Include;
                using var sr = new StreamReader(fi.OpenRead());
                var project = (DrivePortProject)serializer.Deserialize(sr, typeof(DrivePortProject));
                return project?.ProjectName;
            }
            catch
            {
                return null;
            }
        }

        public bool TryLoadProject(string fileName, out string errorMessage)
        {
            try
            {
                // Normalizes the base to exactly one trailing separator. Without it, a base of
                // "/home/u" would also accept paths under "/home/u2".
                var basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(_homePath) ? "." : _homePath))
                    + Path.DirectorySeparatorChar;
                // GetFullPath collapses ".." segments, and an absolute fileName replaces the base
                // in Path.Combine. Either way the result must still start with the base or it is
                // rejected.
                var filename = Path.GetFullPath(Path.Combine(basePath, fileName));
                if (!filename.StartsWith(basePath, StringComparison.Ordinal))
                {
                    errorMessage = $"Invalid file name: {fileName}";
                    return false;
                }

                if (!File.Exists(filename))
                {
                    errorMessage = $"File not found: {fileName}";
                    return false;
                }

                var serializer = new JsonSerializer();
                serializer.Converters.Add(new IsoDateTimeConverter());
                serializer.NullValueHandling = NullValueHandling.Include;
                using var sr = new StreamReader(File.OpenRead(filename));
                var deserialized = (DrivePortProject)serializer.Deserialize(sr, typeof(DrivePortProject));
                if (deserialized == null)
                {
                    errorMessage = "Deserialization failed";
                    return false;
                }

                // Only the metadata is copied. A dump with no theme gets the default light theme.
                _project.ProjectId = deserialized.ProjectId;
                _project.CreationDate = deserialized.CreationDate;
                _project.ProjectName = deserialized.ProjectName;
                _project.AppTheme = deserialized.AppTheme ?? "driveport-light-theme-1";

                // Ports and groups bypass _project and go straight to DrivePortService, which then
                // holds them for later snapshots.
                _drivePortService.Restore(deserialized.DrivePorts, deserialized.Groups);

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, from I/O or malformed JSON, is reported through errorMessage and
                // logged at debug level rather than thrown.
                errorMessage = ex.Message;
                _logger.LogDebug(ex, ex.Message);
                return false;
            }
        }

        public bool TryRestoreProjectSnapshot(out string errorMessage)
        {
            var dir = new DirectoryInfo(_homePath);
            var mostRecent = dir.GetFiles("*.dpdump")
                .OrderByDescending(f => f.LastWriteTime)
                .FirstOrDefault();

            // Returns false with a null message, which lets callers tell "nothing saved yet" apart
            // from a load failure.
            if (mostRecent == null)
            {
                _logger.LogInformation("No previous project found");
                errorMessage = null;
                return false;
            }

            // Passes only the file name, which TryLoadProject combines with the home path again
            // and checks.
            return TryLoadProject(mostRecent.Name, out errorMessage);
        }
    }
}
