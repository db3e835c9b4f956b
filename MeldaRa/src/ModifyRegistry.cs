/*
 * Reads, writes and deletes values under one registry subkey, and toggles a per-user Run entry
 * that starts the application at logon. Value names are upper-cased on Read and Write. Because
 * registry value names are case-insensitive, DeleteKey still matches them without upper-casing. On
 * a caught error a method logs it, shows a dialog when ShowError is set, and returns null, false
 * or 0.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

     namespace MeldaRa
     {
         public class ModifyRegistry
         {
             /// <summary>
             /// Defaults to the current-user hive; for an assembly named MyApp this gives
             /// "SOFTWARE\MYAPP".
             /// </summary>
             public string SubKey { get; set; } = "SOFTWARE\\" + Application.ResourceAssembly.GetName().Name.ToUpper();

             public RegistryKey BaseRegistryKey { get; set; } = Registry.CurrentUser;

             /// <summary>
             /// False by default, so errors are only logged unless a caller sets it.
             /// </summary>
             public bool ShowError  { get; set; }

             /// <summary>
             /// Returns null when the subkey is missing, when the value is missing, or when the
             /// value is not a string, because the cast throws and the catch returns null. Opening
             /// the subkey sits outside the try, so an exception while opening reaches the caller.
             /// </summary>
             public string Read(string KeyName)
             {
                 // Opening the registry key  
                 using RegistryKey rk = BaseRegistryKey.OpenSubKey(SubKey);

                 // If the RegistrySubKey doesn't exist -> (null)  
                 if (rk == null) return null;

                 try
                 {
                     // If the RegistryKey exists I get its value  
                     // or null is returned.  
                     return (string)rk.GetValue(KeyName.ToUpper());
                 }
                 catch (Exception e)
                 {
                     Utils.Error_log(e);
                     // AAAAAAAAAAARGH, an error!  
                     ShowErrorMessage(e, "Reading registry " + KeyName.ToUpper());
                     return null;
                 }
             }

             /// <summary>
             /// CreateSubKey creates the whole subkey path when it is absent, and the registry kind
             /// is chosen from the runtime type of Value.
             /// </summary>
             public bool Write(string KeyName, object Value)
             {
                 try
                 {
                     // Setting  
                     using RegistryKey rk = BaseRegistryKey.CreateSubKey(SubKey);
                     // I have to use CreateSubKey  
                     // (create or open it if already exits),  
                     // 'cause OpenSubKey open a subKey as read-only  
                     rk.SetValue(KeyName.ToUpper(), Value);
                     return true;
                 }
                 catch (Exception e)
                 {
                     Utils.Error_log(e);
                     // AAAAAAAAAAARGH, an error!  
                     ShowErrorMessage(e, "Writing registry " + KeyName.ToUpper());
                     return false;
                 }
             }

             /// <summary>
             /// Deletes a single value, not a key, and a missing subkey counts as success. A
             /// missing value makes DeleteValue throw, which is logged, and the method returns
             /// false.
             /// </summary>
             public bool DeleteKey(string KeyName)
             {
                 try
                 {
                     // Setting  
                     using RegistryKey rk = BaseRegistryKey.OpenSubKey(SubKey, true);
                     // If the RegistrySubKey doesn't exist -> (true)  
                     if (rk == null)
                         return true;
                     else
                         rk.DeleteValue(KeyName);

                     return true;
                 }
                 catch (Exception e)
                 {
                     Utils.Error_log(e);
                     // AAAAAAAAAAARGH, an error!  
                     ShowErrorMessage(e, "Deleting SubKey " + SubKey);
                     return false;
                 }
             }

             /// <summary>
             /// Removes the subkey together with all of its values and child keys. The existence
             /// check is needed because DeleteSubKeyTree throws when the key is absent.
             /// </summary>
             public bool DeleteSubKeyTree()
             {
                 try
                 {
                     // Setting  
                     RegistryKey rk = BaseRegistryKey;
                     // If the RegistryKey exists, I delete it  
                     using RegistryKey existing = rk.OpenSubKey(SubKey);
                     if (existing != null)
                         rk.DeleteSubKeyTree(SubKey);

                     return true;
                 }
                 catch (Exception e)
                 {
                     Utils.Error_log(e);
                     // AAAAAAAAAAARGH, an error!  
                     ShowErrorMessage(e, "Deleting SubKey " + SubKey);
                     return false;
                 }
             }

             /// <summary>
             /// Returns 0 both when the subkey is missing and when an error occurs, so callers
             /// cannot tell those apart from an empty key.
             /// </summary>
             public int SubKeyCount()
             {
                 try
                 {
                     // Setting  
                     using RegistryKey rk = BaseRegistryKey.OpenSubKey(SubKey);
                     // If the RegistryKey exists...  
                     if (rk != null)
                         return rk.SubKeyCount;
                     else
                         return 0;
                 }
                 catch (Exception e)
                 {
                     Utils.Error_log(e);
                     // AAAAAAAAAAARGH, an error!  
                     ShowErrorMessage(e, "Retriving subkeys of " + SubKey);
                     return 0;
                 }
             }

             public int ValueCount()
             {
                 try
                 {
                     // Setting  
                     using RegistryKey rk = BaseRegistryKey.OpenSubKey(SubKey);
                     // If the RegistryKey exists...  
                     if (rk != null)
                         return rk.ValueCount;
                     else
                         return 0;
                 }
                 catch (Exception e)
                 {
                     Utils.Error_log(e);
                     // AAAAAAAAAAARGH, an error!  
                     ShowErrorMessage(e, "Retriving keys of " + SubKey);
                     return 0;
                 }
             }

             /// <summary>
             /// Points the Run entry at MelraRenStarter.exe in the same folder as the running
             /// executable. Setting the entry overwrites any earlier one, and clearing it deletes
             /// the entry only if it exists. There is no try here, so exceptions reach the caller.
             /// </summary>
             public void RegisterInStartup(bool isChecked)
             {
                 using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                 if (isChecked)
                 {
                     registryKey.SetValue("MelraRen XInput Emulator", Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\MelraRenStarter.exe");
                 }
                 else if (registryKey.GetValue("MelraRen XInput Emulator") != null)
                 {
                     registryKey.DeleteValue("MelraRen XInput Emulator");
                 }
             }

             public bool IsRegisteredInStartup()
             {
                 using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
                 // Reports true whenever the entry exists, whatever path it holds.
                 if (registryKey.GetValue("MelraRen XInput Emulator") != null)
                     return true;
                 return false;
             }

             private void ShowErrorMessage(Exception e, string Title)
             {
                 if (ShowError)
                 {
                     // ShowDialog is modal, so the failing call does not return until the user
                     // dismisses the box.
                     CustomMsgBox err = new CustomMsgBox(null, e.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                     err.ShowDialog();
                 }
             }

         }
     }
