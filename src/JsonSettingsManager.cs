/*
 * Loads one settings object of type T from a JSON file when constructed and writes it back as
 * indented JSON on Save or SaveAsync. A file that is missing, unreadable or holds null JSON yields
 * new T(). A semaphore lets only one read or write of the file run at a time within an instance.
 * Constructing needs Global initialized, since it takes its logger, and by default its directory,
 * from there.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.DotNetShared
{
    public sealed class JsonSettingsManager<T> where T : new()
    {
        private readonly ILogger logger;
        readonly SemaphoreSlim fileSemaphore = new(1, 1);

        /// <summary>
        /// For a type named AppSettings this is AppSettings.json in the CommonData directory.
        /// </summary>
        public JsonSettingsManager() : this(Path.Combine(Global.RALLEREXPath.GetDirectoryOrDefault(PathIds.CommonData), typeof(T).Name + ".json"))
        {
        }

        public JsonSettingsManager(string? filepath)
        {
            // The logger is created before Deserialize runs, since a failed load is logged.
            logger = Global.LogFactory.CreateLogger<JsonSettingsManager<T>>();

            this.Filepath = filepath;
            this.Settings = Deserialize();
        }

        public string? Filepath { get; }

        /// <summary>
        /// The same instance is kept for the manager's life; saving writes its current state.
        /// </summary>
        public T Settings { get; }

        public void Save()
        {
            try
            {
                fileSemaphore.Wait();
                File.WriteAllText(Filepath, Serialize());
            }
            finally
            {
                fileSemaphore.Release();
            }
        }

        public async Task SaveAsync()
        {
            try
            {
                await fileSemaphore.WaitAsync().ConfigureAwait(false);
                await File.WriteAllTextAsync(this.Filepath, Serialize()).ConfigureAwait(false);
            }
            finally
            {
                fileSemaphore.Release();
            }
        }

        private string Serialize() => JsonSerializer.Serialize(this.Settings, new JsonSerializerOptions { WriteIndented = true });

        private T Deserialize()
        {
            T? toReturn = default;
            if (File.Exists(Filepath))
            {
                try
                {
                    fileSemaphore.Wait();
                    toReturn = JsonSerializer.Deserialize<T>(File.ReadAllText(Filepath));
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "{name}: failed to load JSON", typeof(T).Name);
                }
                finally
                {
                    fileSemaphore.Release();
                }
            }

            // JSON text "null" deserializes to null and also falls back to new T().
            return toReturn ?? new T();
        }
    }
}
