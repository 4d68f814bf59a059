using UnityEditor;
using UnityEngine;

[InitializeOnLoad]
public static class ReadmeEditor
{

    // check if already read the file
    static ReadmeEditor()
    {
        // Check if the thing has already been shown
        if (!SessionState.GetBool("FIRST_INIT_DONE", false))
        {
            // do your check if the readme should be shown or not
            var readme = SelectReadme();

            // Set before the null check, so a missing readme is not searched for again this
            // session.
            SessionState.SetBool("FIRST_INIT_DONE", true);
            if (!readme)
            {
                return;
            }


            if (!readme.loadedLayout)
            {
                LoadLayout();
                readme.loadedLayout = true;
            }
        }
    }

    // grab the readme from the AssetDatabase
    private static Readme SelectReadme()
    {
        // Needs exactly one match. Zero or several matches return null and nothing is loaded.
        var ids = AssetDatabase.FindAssets("readme t:readme");
        if (ids.Length == 1)
        {
            var readmeObject =
                AssetDatabase.LoadMainAssetAtPath(AssetDatabase.GUIDToAssetPath(ids[0]));
            return (Readme)readmeObject;
        }

        return null;
    }

    private static void LoadLayout()
    {
        var assembly = typeof(EditorApplication).Assembly;
        // Reached by reflection. Passing true makes GetType throw if the type is absent.
        var windowLayout = assembly.GetType("UnityEditor.WindowLayout", true);
        var method = windowLayout.GetMethod("LoadWindowLayout",
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
        method.Invoke(null, new object[] { "Assets/ExampleRes/Help/readme.wlt", false });
    }
}
