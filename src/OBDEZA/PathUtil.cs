using UnityEngine;

namespace OBDEZA
{
    public static class PathUtil
    {
        /// <summary>
        /// That file in the application's documents folder.
        /// </summary>
        public static string GetDocumentPath(string fileName)
        {
            return System.IO.Path.Combine(Application.persistentDataPath, fileName);
        }
    }
}
