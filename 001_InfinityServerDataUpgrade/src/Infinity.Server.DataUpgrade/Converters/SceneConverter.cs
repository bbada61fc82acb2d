/*
 * Copies a scene's ID and name into the shared Scene and always marks it manual, whatever the old
 * record said.
 */
using System;
using Infinity.Shared.Dtos;

namespace Infinity.Server.DataUpgrade
{
    public static class SceneConverter
    {
        public static Scene Convert(Dtos.Scene scene)
        {
            var returnScene = new Scene();
            returnScene.Id = scene.ID;
            returnScene.Name = scene.Name;
            returnScene.IsManual = true;

            return returnScene;
        }
    }
}
