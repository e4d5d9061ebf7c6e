/*
 * Exposes installation details read from the Windows registry under RegistryBasePath: the install
 * directory, an installation GUID and two language numbers. Each property calls
 * EnsureInstallationData, which fills the static fields, before returning its value.
 */
using System;
using Microsoft.Win32;

namespace CitiesXL.Content
{
	public static class Utility
	{
		static private bool InstallationDataInitialized = false;
		static private string m_InstallationDirectoryName;
		static private Guid? m_InstallationId;
		static private int? m_InstallationLanguage = null;
		static private int? m_InstallationLanguageSelected = null;

		static void EnsureInstallationData()
		{
			if (!InstallationDataInitialized)
			{
				m_InstallationDirectoryName = (string)Registry.GetValue(RegistryBasePath + "\\" + @"Cities XL", "HD_PATH", null);
				string valueString = (string)Registry.GetValue(RegistryBasePath + "\\" + @"Cities XL_GUID", "GUID", null);

				try
				{
					// A missing GUID value gives null here, and new Guid throws on null or badly
					// formed text, so both cases leave InstallationId null.
					m_InstallationId = new Guid(valueString);
				}
				catch
				{
					m_InstallationId = null;
				}

				valueString = (string)Registry.GetValue(RegistryBasePath + "\\" + @"Cities XL", "LANGUAGE", null);
				int intValue;

				// A missing or non-numeric value leaves the language null rather than 0.
				if (valueString != null && int.TryParse(valueString, out intValue))
					m_InstallationLanguage = intValue;
				else
					m_InstallationLanguage = null;

				valueString = (string)Registry.GetValue(RegistryBasePath + "\\" + @"Cities XL", "SELECTED_LANGUAGE", null);
				
				if (valueString != null && int.TryParse(valueString, out intValue))
					m_InstallationLanguageSelected = intValue;
				else
					m_InstallationLanguageSelected = null;
			}
		}

		/// <summary>
		/// Static field initializers run before the first access to any member, so this path is set
		/// before EnsureInstallationData uses it even though it is declared later.
		/// </summary>
		static public readonly string RegistryBasePath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Monte Cristo";

		public static string InstallationDirectoryName
		{
			get
			{
				EnsureInstallationData();

				return m_InstallationDirectoryName;
			}
		}

		public static Guid? InstallationId
		{
			get
			{
				EnsureInstallationData();
				
				return m_InstallationId;
			}
		}

		public static int? InstallationLanguage
		{
			get
			{
				EnsureInstallationData();

				return m_InstallationLanguage;
			}
		}

		public static int? InstallationLanguageSelected
		{
			get
			{
				EnsureInstallationData();

				return m_InstallationLanguageSelected;
			}
		}
	}
}
