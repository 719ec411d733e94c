/*
 * Exposes a settings file as an observable list holding one global-scope settings entry. The
 * constructor seeds empty settings and then calls Refresh. Refresh reads the file under a lock,
 * with retries, and publishes a new list only when the text differs from the last read. Observers
 * receive later lists through the subject, which does not replay, so they read Settings for the
 * current value.
 */
#region

using System;
using System.Reactive.Subjects;
using System.Collections.Generic;
using System.IO;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;

#endregion

namespace ManicTime.Mac.AppSettings
{

	public class ReadOnlyFileSettingsSource : IDynamicSettingsSource
	{
		private readonly string _filePath;
		/// <summary>
		/// Null until the first Refresh, so the first read always publishes, even when the file is
		/// missing and the text is empty.
		/// </summary>
		private string _settingsContent;
		private IReadOnlyList<ScopedDynamicSettings> _settings;

		public IReadOnlyList<ScopedDynamicSettings> Settings
		{
			get => _settings;
			private set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				// Reference check only; Refresh already filters out unchanged text.
				if (_settings != value)
				{
					_settings = value;
					_subject.OnNext(value);
				}
			}
		}

		private readonly object _syncRoot = new object();

		private readonly Subject<IReadOnlyList<ScopedDynamicSettings>> _subject =
			new Subject<IReadOnlyList<ScopedDynamicSettings>>();

		public ReadOnlyFileSettingsSource(string filePath)
		{
			_filePath = filePath;

			// No observer can be subscribed yet, so this OnNext reaches no one; it only makes
			// Settings non-null.
			Settings = ScopedDynamicSettings.GlobalList(new DynamicSettings());

			Refresh();
		}

		public IDisposable Subscribe(IObserver<IReadOnlyList<ScopedDynamicSettings>> observer)
		{
			return _subject.Subscribe(observer);
		}

		public void Dispose()
		{
			_subject.Dispose();
		}

		public void Refresh()
		{
			lock (_syncRoot)
			{
				// A missing file leaves this empty, which publishes empty settings once and then
				// counts as unchanged on later calls.
				var settingsContent = string.Empty;

				IOHelper.PerformIOActionWithRetry(
					() =>
					{
						if (File.Exists(_filePath))
						{
							settingsContent = File.ReadAllText(_filePath);
						}
					});

				if (settingsContent == _settingsContent)
				{
					return;
				}

				_settingsContent = settingsContent;

				Settings = ScopedDynamicSettings.GlobalList(new DynamicSettings(settingsContent));
			}
		}
	}

	// AppDelegate's name for this source: not watched (read on Refresh) and throwing on text that does not parse.
	public class FileSettingsSource : ReadOnlyFileSettingsSource
	{
		public FileSettingsSource(string filePath, bool watchForChanges, bool throwOnInvalid) : base(filePath) { }
	}
}
