using Infinity.Server.Services.Security;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using System.Reflection;

namespace Infinity.Server.Services.InfinityApi
{
    /// <summary>
    /// Filters the collections inside a Data object in place, by scene and by what the user is
    /// authorized to command.
    /// </summary>
    public class InfinityApiSecurityHelper
    {
        private readonly SecurityService SecurityService;

        public InfinityApiSecurityHelper(SecurityService securityService)
        {
            this.SecurityService = securityService;
        }

        /// <summary>
        /// Applies a filter to the data object given by CommandStrings and Scene id.
        /// Must iterate through all collections of data and all collection members looking for matches.
        /// </summary>
        /// <param name="data">The data to filter.</param>
        /// <param name="sceneId">The scene ID (aka devices currently on scene).</param>
        public void CleanDataByUserAndScene(Data data, String sceneId, User user)
        {
            PropertyInfo[] dataProperties = data.TypeProperties;
            foreach (PropertyInfo dataProperty in dataProperties)
            {
                AttemptToCleanDataProperty(data, sceneId, dataProperty, user);
            }

            // This second pass runs only after per-user filtering. When a scene is given, it also
            // strips command-targetable items that are not scene members, so only scene-level
            // items of those kinds survive.
            CleanSceneObject(data, sceneId, dataProperties);
        }

        /// <summary>
        /// Attempts to clean the data property of objects inside a collection.
        /// </summary>
        /// <param name="data">The data object that was inputted.</param>
        /// <param name="sceneId">The Scene Id to clean all data to.</param>
        /// <param name="property">The property that was found.</param>
        /// <param name="user">The actual user to use.</param>
        private void AttemptToCleanDataProperty(Data data, String sceneId, PropertyInfo property, User user)
        {
            object propertyValue = property.GetValue(data, null);
            if (propertyValue != null)
            {
                // Only properties whose declared type implements IList are filtered. Other
                // property types and null values are left untouched.
                if (typeof(System.Collections.IList).IsAssignableFrom(property.PropertyType))
                {
                    var collection = (System.Collections.IList)propertyValue;
                    if (collection != null)
                    {
                        Type collectionType = collection.GetType().BaseType;
                        // A collection is processed only when its runtime base type is a
                        // constructed generic type. Any other collection is left unfiltered.
                        if (collectionType != null && collectionType.GenericTypeArguments.Length > 0)
                        {
                            // Items are collected first and removed afterwards. Removing inside
                            // the index loop would shift later items down and skip the next one.
                            var removeItems = new List<object>();
                            // At this point we have a collection object.
                            // We will decide which obj needs to be removed.
                            this.BuildItemsToRemoveCollection(sceneId, collection, removeItems, user);

                            // Remove All the objects marked for removal.
                            RemoveAllInvalidItems(collection, removeItems);
                        }
                    }
                }
            }
        }        

        /// <summary>
        /// Removes all invalid items.
        /// </summary>
        /// <param name="collection">The collection to remove items from.</param>
        /// <param name="removeItems">The items to remove.</param>
        private static void RemoveAllInvalidItems(System.Collections.IList collection, List<object> removeItems)
        {
            // Each Remove call drops the first match found by Equals. An item queued twice is
            // removed twice.
            removeItems.ForEach(item =>
            {
                collection.Remove(item);
            });
        }

        /// <summary>
        /// Adds all items to remove to the collection.
        /// </summary>
        /// <param name="sceneId">The Scene ID of the command.</param>
        /// <param name="collection">The collection to remove items from.</param>
        /// <param name="removeItems">The collection used for removing them.</param>
        /// <param name="user">The user to use.</param>
        private void BuildItemsToRemoveCollection(String sceneId, System.Collections.IList collection, List<object> removeItems, User user)
        {
            for (var collectionIndex = 0; collectionIndex < collection.Count; collectionIndex++)
            {
                object collectionItem = collection[collectionIndex];
                
                // Command String Support is our security.  We need to disregard anything that can't be targeted with a command.
                // Any data with command string support is part of our security.
                if (collectionItem is ICommandStringMappable mappable)
                {
                    // Items that are not ICommandStringMappable are never removed here.
                    switch (collectionItem)
                    {
                        // When the guard fails because the scene matches, evaluation falls through
                        // to the DataObjectBase case. A same-scene member is still checked for
                        // authorization. A null sceneId only keeps members whose SceneId is also
                        // null.
                        case ISceneMember sceneMember when sceneMember.SceneId != sceneId:
                        {
                            removeItems.Add(collectionItem);
                            // A wrong-scene item is already removed, so the authorization call is
                            // skipped for it.
                            continue;
                        }
                        // Mappable items that are neither mismatched scene members nor
                        // DataObjectBase are kept without an authorization check.
                        case DataObjectBase dataObject:
                        {
                            var desiredCommand = this.BuildTempCommand(mappable, dataObject, user);
                            var isAuthorized = this.SecurityService.IsAuthorized(desiredCommand);
                            if (!isAuthorized && collectionItem != null)
                            {
                                removeItems.Add(collectionItem);
                            }

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a temporary authorization command for an item with enough information to be made.
        /// </summary>
        /// <param name="commandStringMappable">The comand string mappable item.</param>
        /// <param name="dataObjectBase">The data object to extho from.</param>
        /// <param name="user">The user to use.</param>
        /// <returns>An APICommand with just the authorization information.</returns>
        private ApiCommand BuildTempCommand(ICommandStringMappable commandStringMappable, DataObjectBase dataObjectBase, User user)
        {
            // This command is only built to ask SecurityService. The All operator and the fixed
            // origin describe the check, not a real operation.
            ApiCommand command = new ApiCommand()
            {
                CommandString = commandStringMappable.CommandString,
                Id = dataObjectBase.Id,
                CommandOperator = CommandOperators.All,
                CurrentUser = user,
                Origin = "InfinityApiService"
            };

            // Node is added only for INodeChild items, so authorization can take the owning node
            // into account.
            if (dataObjectBase is INodeChild childable)
            {
                string node = childable.Node;
                command.Parameters.Add("Node", node);
            }

            return command;
        }

        /// <summary>
        /// Cleans a scene object.
        /// </summary>
        /// <param name="data">The complete data.</param>
        /// <param name="sceneId">The scene id to clean to.</param>
        /// <param name="dataProperties">The current properties to look for collections to clean.</param>
        private static void CleanSceneObject(Data data, String sceneId, PropertyInfo[] dataProperties)
        {
            // With a null or empty scene id this pass does nothing, and non-scene items are kept.
            if (!String.IsNullOrEmpty(sceneId))
            {
                foreach (PropertyInfo dataProperty in dataProperties)
                {
                    object propertyValue = dataProperty.GetValue(data, null);
                    if (propertyValue != null)
                    {
                        if (typeof(System.Collections.IList).IsAssignableFrom(dataProperty.PropertyType))
                        {
                            var collection = (System.Collections.IList)propertyValue;
                            if (collection != null)
                            {
                                Type collectionType = collection.GetType().BaseType;
                                if (collectionType != null && collectionType.GenericTypeArguments.Length > 0)
                                {
                                    var removeItems = new List<object>();
                                    
                                    // At this point we have a collection object.
                                    // We will decide which obj needs to be removed.
                                    BuildSceneItemstoRemoveCollection(collection, removeItems);

                                    // Remove All the objects marked for removal.
                                    RemoveAllInvalidItems(collection, removeItems);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void BuildSceneItemstoRemoveCollection(System.Collections.IList collection, List<object> removeItems)
        {
            for (var collectionIndex = 0; collectionIndex < collection.Count; collectionIndex++)
            {
                object collectionItem = collection[collectionIndex];
                // With a scene selected, every command-targetable item that is not an ISceneMember
                // is removed, whatever the user's rights.
                if (collectionItem is ICommandStringMappable && collectionItem != null && !(collectionItem is ISceneMember))
                {
                    removeItems.Add(collectionItem);
                }
            }
        }
    }
}
