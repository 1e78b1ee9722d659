/*
 * Gathers four text fields in an editor window and, on Ok, turns them into a C# subclass of the
 * mod tools Level class using an inline template. OnGUI stores the typed text in instance fields
 * each redraw, and OnSave reads them later. OnSave checks the name, resolves a target folder,
 * creates missing directories, writes and imports the file, then closes. Either error shows a
 * dialog and leaves the window open for another try.
 */
namespace Dorteria.SimplePlanes.ModTools.Editor
{
   using System;
   using System.CodeDom.Compiler;
   using System.IO;
   using UnityEditor;
   using UnityEngine;

   internal class CreateLevelScriptDialog : EditorWindow
   {
      /// <summary>
      /// Parent of the Assets folder, used to turn the asset-relative script path into an absolute
      /// file path.
      /// </summary>
      private static string _projectDirectory = new DirectoryInfo(Application.dataPath).Parent.FullName;

      private string _levelDescription;
      private string _levelMapName;
      private string _levelName;
      private string _levelScriptName;

      public CreateLevelScriptDialog()
      {
         titleContent = new GUIContent("Create Level");
         // Centers a 400x120 window on the screen resolution, so 1920x1080 gives x 760 and y 480.
         position = new Rect((Screen.currentResolution.width / 2) - 200, (Screen.currentResolution.height / 2) - 60, 400, 120);
      }

      public static void ShowCreateLevelScriptDialog()
      {
         // GetWindow reuses an already open window of this type rather than creating another.
         CreateLevelScriptDialog window = GetWindow<CreateLevelScriptDialog>();
         window.Show();
      }

      private void OnGUI()
      {
         _levelScriptName = EditorGUILayout.TextField("Script Name", _levelScriptName);
         _levelName = EditorGUILayout.TextField("Name", _levelName);
         _levelDescription = EditorGUILayout.TextField("Description", _levelDescription);
         _levelMapName = EditorGUILayout.TextField("Map Name", _levelMapName);

         GUILayout.FlexibleSpace();

         GUILayout.BeginHorizontal();
         GUILayout.FlexibleSpace();
         if (GUILayout.Button("Cancel", GUILayout.Width(80)))
         {
            Close();
         }

         if (GUILayout.Button("Ok", GUILayout.Width(80)))
         {
            OnSave();
         }

         GUILayout.EndHorizontal();
      }

      private void OnSave()
      {
         // A null field becomes empty, which fails the identifier check below. The trimmed name is
         // written back so the template uses it.
         _levelScriptName = (_levelScriptName ?? string.Empty).Trim();
         if (!CodeGenerator.IsValidLanguageIndependentIdentifier(_levelScriptName))
         {
            EditorUtility.DisplayDialog("Invalid Level Script Name", "The level script name must be a valid C# class name", "Close");
         }
         else
         {
            // A folder is used only when exactly one asset is selected. A selected file fails
            // IsValidFolder and falls back to the default folder.
            string directory = (Selection.assetGUIDs.Length == 1) ? AssetDatabase.GUIDToAssetPath(Selection.assetGUIDs[0]) : null;
            if (string.IsNullOrEmpty(directory) || !AssetDatabase.IsValidFolder(directory))
            {
               directory = "Assets/Scripts/Levels";
            }

            // From here on, directory holds the asset-relative file path, which ImportAsset needs
            // below.
            directory = Path.Combine(directory, _levelScriptName + ".cs");

            FileInfo scriptFile = new FileInfo(Path.Combine(_projectDirectory, directory));
            if (!scriptFile.Directory.Exists)
            {
               scriptFile.Directory.Create();
            }

            // An existing file is never overwritten.
            if (scriptFile.Exists)
            {
               EditorUtility.DisplayDialog("Script Already Exists", "A script already exists at path: " + scriptFile.FullName, "Ok");
            }
            else
            {
               const string Template =
@"/// <summary>
/// A SimplePlanes custom level.
/// </summary>
public class %SCRIPT_NAME% : Dorteria.SimplePlanes.ModTools.Level
{
   /// <summary>
   /// Initializes a new instance of the <see cref=""%SCRIPT_NAME%""/> class.
   /// </summary>
   public %SCRIPT_NAME%()
      : base(""%NAME%"", ""%MAP_NAME%"", ""%DESCRIPTION%"")
   {
   }
}";

               // Each value goes inside a string literal of the generated class, so its backslashes
               // and double quotes are escaped.
               Func<string, string> literal = x => (x ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
               string content =
                  Template.Replace("%SCRIPT_NAME%", _levelScriptName ?? string.Empty)
                     .Replace("%NAME%", literal(_levelName))
                     .Replace("%DESCRIPTION%", literal(_levelDescription))
                     .Replace("%MAP_NAME%", literal(_levelMapName));

               File.WriteAllText(scriptFile.FullName, content);

               // Unity compiles the new script only once it is imported.
               AssetDatabase.ImportAsset(directory, ImportAssetOptions.ForceUpdate);
               Close();
            }
         }
      }
   }
}
