/*
 * Fluent builders for ApiCommand: every method returns the command it was given, so calls chain,
 * for example apiCommand.Scene(id).Update(obj, sceneId). Command and ID set the target, Operator
 * sets the action, and the parameter helpers fill Parameters, creating it on first use and
 * upper-casing keys. The shorthand methods only combine these primitives. A later call in a chain
 * overwrites what an earlier one set for the same field or the same upper-cased key. The exception
 * is the dictionary overload of AddParameters, which goes through the collection's Add.
 */
using System;
using System.Collections.Generic;

using Infinity.Shared.Dtos;

namespace Infinity.Shared.Helpers
{
    public static class ApiCommandHelpers
    {
        /// <summary>
        /// Sets the entity type the command targets. The typed shorthands such as Zone or Scene all
        /// route through here, so a later call in a chain replaces an earlier one. CommandHelpers
        /// turns the value into upper-case text, e.g. Scene into "SCENE".
        /// </summary>
        public static ApiCommand Command(this ApiCommand apiCommand, CommandStrings commandString)
        {
            apiCommand.CommandString = commandString;
            return apiCommand;
        }
        /// <summary>
        /// Sets the action. CommandHelpers.OperatorToString later turns it into its symbol form,
        /// e.g. Update into "/".
        /// </summary>
        public static ApiCommand Operator(this ApiCommand apiCommand, CommandOperators commandOperator)
        {
            apiCommand.CommandOperator = commandOperator;
            return apiCommand;
        }
        /// <summary>
        /// Sets the target identifier. Besides entity ids it carries address strings for Ingest and
        /// Lwrp and fixed verbs such as LOGIN or STARTBATCH.
        /// </summary>
        public static ApiCommand ID(this ApiCommand apiCommand, string id)
        {
            apiCommand.Id = id;
            return apiCommand;
        }
        /// <summary>
        /// Adds one parameter under the upper-cased key, so "Port" and "port" both land on "PORT"
        /// and the later call overwrites the earlier one. A null or empty key is skipped and
        /// Parameters is not even created. The value may be null and is stored as null.
        /// </summary>
        public static ApiCommand AddParameter(this ApiCommand apiCommand, string key, object value)
        {
            if (!string.IsNullOrEmpty(key))
            {
                // Created lazily, so a command that never receives a parameter keeps Parameters
                // null.
                apiCommand.Parameters ??= [];
                apiCommand.Parameters.AddOrUpdate(key.ToUpper(), value!);
            }
            return apiCommand;
        }
        /// <summary>
        /// Fixed-arity overloads for two to five pairs, applied left to right so a repeated key
        /// keeps its last value, e.g. ("a", 1, "A", 2) leaves A=2. Unlike AddParameter they do not
        /// skip empty keys, and a null key throws when ToUpper is called on it.
        /// </summary>
        public static ApiCommand AddParameters(this ApiCommand apiCommand, string key, object value, string key1, object value1)
        {
            apiCommand.Parameters ??= [];
            apiCommand.Parameters.AddOrUpdate(key.ToUpper(), value!);
            apiCommand.Parameters.AddOrUpdate(key1.ToUpper(), value1!);
            return apiCommand;
        }
        public static ApiCommand AddParameters(this ApiCommand apiCommand, string key, object value, string key1, object value1, string key2, object value2)
        {
            apiCommand.Parameters ??= [];
            apiCommand.Parameters.AddOrUpdate(key.ToUpper(), value!);
            apiCommand.Parameters.AddOrUpdate(key1.ToUpper(), value1!);
            apiCommand.Parameters.AddOrUpdate(key2.ToUpper(), value2!);
            return apiCommand;
        }
        public static ApiCommand AddParameters(this ApiCommand apiCommand, string key, object value, string key1, object value1, string key2, object value2, string key3, object value3)
        {
            apiCommand.Parameters ??= [];
            apiCommand.Parameters.AddOrUpdate(key.ToUpper(), value!);
            apiCommand.Parameters.AddOrUpdate(key1.ToUpper(), value1!);
            apiCommand.Parameters.AddOrUpdate(key2.ToUpper(), value2!);
            apiCommand.Parameters.AddOrUpdate(key3.ToUpper(), value3!);
            return apiCommand;
        }
        public static ApiCommand AddParameters(this ApiCommand apiCommand, string key, object value, string key1, object value1, string key2, object value2, string key3, object value3, string key4, object value4)
        {
            apiCommand.Parameters ??= [];
            apiCommand.Parameters.AddOrUpdate(key.ToUpper(), value!);
            apiCommand.Parameters.AddOrUpdate(key1.ToUpper(), value1!);
            apiCommand.Parameters.AddOrUpdate(key2.ToUpper(), value2!);
            apiCommand.Parameters.AddOrUpdate(key3.ToUpper(), value3!);
            apiCommand.Parameters.AddOrUpdate(key4.ToUpper(), value4!);
            return apiCommand;
        }
        /// <summary>
        /// Routes each tuple through AddParameter, so empty keys are skipped here. With no tuples,
        /// Parameters is left as it was, possibly null.
        /// </summary>
        public static ApiCommand AddParameters(this ApiCommand apiCommand, params (string key, object value)[] parameters)
        {
            foreach (var (key, value) in parameters)
            {
                apiCommand.AddParameter(key, value);
            }
            return apiCommand;
        }
        /// <summary>
        /// Copies a whole dictionary, upper-casing each key. It calls Add rather than AddOrUpdate,
        /// so a key already in Parameters, or two source keys that differ only in case, meet the
        /// duplicate handling of Add instead of being overwritten. A null dictionary fails in the
        /// foreach after Parameters has been created.
        /// </summary>
        public static ApiCommand AddParameters(this ApiCommand apiCommand, Dictionary<string, object> parameters)
        {
            apiCommand.Parameters ??= [];
            foreach (var parameter in parameters)
            {
                apiCommand.Parameters.Add(parameter.Key.ToUpper(), parameter.Value);
            }
            return apiCommand;
        }

        /// <summary>
        /// Only ever sets the flag to true; no helper here clears it again.
        /// </summary>
        public static ApiCommand SupressBroadcast(this ApiCommand apiCommand)
        {
            apiCommand.SupressBroadcast = true;
            return apiCommand;
        }
        /// <summary>
        /// Hands the command to the data object's To method so the object can contribute its own
        /// values. The Add, AddUpdate and Update overloads taking an IDataObject call this after
        /// setting the operator.
        /// </summary>
        public static ApiCommand ExtractParas(this ApiCommand apiCommand, IDataObject obj)
        {
            obj.To(apiCommand);
            return apiCommand;
        }
        /// <summary>
        /// Replaces any previous Meta with the given object; null is passed through as is.
        /// </summary>
        public static ApiCommand Meta(this ApiCommand apiCommand, object meta)
        {
            apiCommand.Meta = meta;
            return apiCommand;
        }
        /// <summary>
        /// The entity shorthands from here on come in pairs. The bare form sets only the command
        /// string and leaves any earlier Id on a reused command in place. The id form also
        /// overwrites Id.
        /// </summary>
        public static ApiCommand Renderer(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Renderer);
        }
        public static ApiCommand Renderer(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.Renderer).ID(id);
        }

        public static ApiCommand Key(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Key);
        }
        public static ApiCommand Key(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.Key).ID(id);
        }
        public static ApiCommand Group(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Group);
        }
        public static ApiCommand Group(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.Group).ID(id);
        }
        public static ApiCommand Firmware(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Firmware);
        }
        public static ApiCommand Firmware(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.Firmware).ID(id);
        }
        public static ApiCommand PartyLine(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.PartyLine);
        }
        public static ApiCommand PartyLine(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.PartyLine).ID(id);
        }
        /// <summary>
        /// Takes an address string instead of an entity id and stores it in Id exactly as given.
        /// </summary>
        public static ApiCommand Ingest(this ApiCommand apiCommand, string ipAddress)
        {
            return apiCommand.Command(CommandStrings.Ingest).ID(ipAddress);
        }
        public static ApiCommand Ingest(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Ingest);
        }
        public static ApiCommand Intercom(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Intercom);
        }
        public static ApiCommand Intercom(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.Intercom).ID(id);
        }

        public static ApiCommand CustomColour(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.CustomColour);
        }
        public static ApiCommand CustomColour(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.CustomColour).ID(id);
        }
        public static ApiCommand VirtualPort(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.VirtualPort);
        }
        public static ApiCommand VirtualPort(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.VirtualPort).ID(id);
        }
        public static ApiCommand Ifb(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Ifb);
        }
        public static ApiCommand Ifb(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.Ifb).ID(id);
        }
        public static ApiCommand ExpansionPanel(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.ExpansionPanel);
        }
        public static ApiCommand ExpansionPanel(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.ExpansionPanel).ID(id);
        }
        public static ApiCommand Node(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Node);
        }
        public static ApiCommand Node(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.Node).ID(id);
        }
        public static ApiCommand Zone(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Zone);
        }
        public static ApiCommand Zone(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.Zone).ID(id);
        }
        public static ApiCommand ManualAdvert(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.ManualAdvert);
        }
        public static ApiCommand ManualAdvert(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.ManualAdvert).ID(id);
        }
        public static ApiCommand WebLink(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.WebLink);
        }
        public static ApiCommand WebLink(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.WebLink).ID(id);
        }
        public static ApiCommand User(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.User);
        }
        public static ApiCommand User(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.User).ID(id);
        }
        public static ApiCommand UserGroup(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.UserGroup);
        }
        public static ApiCommand UserGroup(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.UserGroup).ID(id);
        }
        /// <summary>
        /// Writes the scene id under the same SCENEID key that the operator overloads taking a
        /// sceneId use, so whichever of these runs last in the chain wins.
        /// </summary>
        public static ApiCommand SceneId(this ApiCommand apiCommand, string sceneId)
        {
            apiCommand.Parameters ??= [];
            apiCommand.Parameters.AddOrUpdate("SCENEID", sceneId);
            return apiCommand;
        }

        public static ApiCommand Scene(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Scene);
        }
        public static ApiCommand Scene(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.Scene).ID(id);
        }
        /// <summary>
        /// Attaches the whole sequence as one WATCH parameter value without enumerating it here.
        /// </summary>
        public static ApiCommand Scene(this ApiCommand apiCommand, string id, IEnumerable<string> watch)
        {
            return apiCommand.Command(CommandStrings.Scene).ID(id).AddParameter("WATCH", watch);
        }
        public static ApiCommand Source(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Source);
        }
        public static ApiCommand Source(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.Source).ID(id);
        }
        public static ApiCommand SapSource(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.SapSource);
        }
        public static ApiCommand SapSource(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.SapSource).ID(id);
        }

        public static ApiCommand Destination(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Destination);
        }
        public static ApiCommand Destination(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.Destination).ID(id);
        }
        public static ApiCommand GpiPort(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.GpiPort);
        }
        public static ApiCommand GpiPort(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.GpiPort).ID(id);
        }
        public static ApiCommand GpoPort(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.GpoPort);
        }
        public static ApiCommand GpoPort(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.GpoPort).ID(id);
        }
        public static ApiCommand GpiFunction(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.GpiFunction);
        }
        public static ApiCommand GpiFunction(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.GpiFunction).ID(id);
        }
        public static ApiCommand GpiFixedFunction(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.GpiFixedFunction);
        }
        public static ApiCommand GpiFixedFunction(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.GpiFixedFunction).ID(id);
        }
        public static ApiCommand GpoFixedFunction(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.GpoFixedFunction);
        }
        public static ApiCommand GpoFixedFunction(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.GpoFixedFunction).ID(id);
        }
        public static ApiCommand GpoFunction(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.GpoFunction);
        }
        public static ApiCommand GpoFunction(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.GpoFunction).ID(id);
        }
        public static ApiCommand System(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.System);
        }
        public static ApiCommand System(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Command(CommandStrings.System).ID(id);
        }
        public static ApiCommand Lwrp(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Lwrp);
        }
        /// <summary>
        /// Puts the address in Id and adds a PORT parameter. The key is never empty, so when port
        /// is null PORT is still stored, with a null value, rather than left out.
        /// </summary>
        public static ApiCommand Lwrp(this ApiCommand apiCommand, string ipAddress, int? port = null)
        {
            return apiCommand.Command(CommandStrings.Lwrp).ID(ipAddress).AddParameter("Port", port);
        }
        /// <summary>
        /// Same as Command, with an optional id overload, for a command string held in a variable.
        /// </summary>
        public static ApiCommand CommandString(this ApiCommand apiCommand, CommandStrings commandString)
        {
            return apiCommand.Command(commandString);
        }
        public static ApiCommand CommandString(this ApiCommand apiCommand, CommandStrings commandString, string id)
        {
            return apiCommand.Command(commandString).ID(id);
        }

        /// <summary>
        /// Operator shorthands follow one order: set the operator, then extract the data object,
        /// then add SCENEID. Because of that order, a SCENEID entry already in Parameters,
        /// including one written during extraction, is replaced by the sceneId argument.
        /// </summary>
        public static ApiCommand Add(this ApiCommand apiCommand)
        {
            return apiCommand.Operator(CommandOperators.Add);
        }
        public static ApiCommand Add(this ApiCommand apiCommand, IDataObject extractionObject)
        {
            return apiCommand.Operator(CommandOperators.Add).ExtractParas(extractionObject);
        }
        public static ApiCommand Add(this ApiCommand apiCommand, string sceneId)
        {
            return apiCommand.Operator(CommandOperators.Add).AddParameter("SCENEID", sceneId);
        }
        public static ApiCommand Add(this ApiCommand apiCommand, IDataObject extractionObject, string sceneId)
        {
            return apiCommand.Operator(CommandOperators.Add).ExtractParas(extractionObject).AddParameter("SCENEID", sceneId);
        }
        public static ApiCommand AddUpdate(this ApiCommand apiCommand)
        {
            return apiCommand.Operator(CommandOperators.AddUpdate);
        }
        public static ApiCommand AddUpdate(this ApiCommand apiCommand, IDataObject extractionObject)
        {
            return apiCommand.Operator(CommandOperators.AddUpdate).ExtractParas(extractionObject);
        }
        public static ApiCommand AddUpdate(this ApiCommand apiCommand, string sceneId)
        {
            return apiCommand.Operator(CommandOperators.AddUpdate).AddParameter("SCENEID", sceneId);
        }
        public static ApiCommand AddUpdate(this ApiCommand apiCommand, IDataObject extractionObject, string sceneId)
        {
            return apiCommand.Operator(CommandOperators.AddUpdate).ExtractParas(extractionObject).AddParameter("SCENEID", sceneId);
        }
        public static ApiCommand Update(this ApiCommand apiCommand)
        {
            return apiCommand.Operator(CommandOperators.Update);
        }
        public static ApiCommand Update(this ApiCommand apiCommand, IDataObject extractionObject)
        {
            return apiCommand.Operator(CommandOperators.Update).ExtractParas(extractionObject);
        }
        public static ApiCommand Update(this ApiCommand apiCommand, string sceneId)
        {
            return apiCommand.Operator(CommandOperators.Update).AddParameter("SCENEID", sceneId);
        }
        public static ApiCommand Update(this ApiCommand apiCommand, IDataObject extractionObject, string sceneId)
        {
            return apiCommand.Operator(CommandOperators.Update).ExtractParas(extractionObject).AddParameter("SCENEID", sceneId);
        }
        public static ApiCommand Remove(this ApiCommand apiCommand)
        {
            return apiCommand.Operator(CommandOperators.Remove);
        }
        public static ApiCommand Remove(this ApiCommand apiCommand, string sceneId)
        {
            return apiCommand.Operator(CommandOperators.Remove).AddParameter("SCENEID", sceneId);
        }
        /// <summary>
        /// Defaults to true, so a bare call marks the command as a transaction; pass false to clear
        /// the flag.
        /// </summary>
        public static ApiCommand IsTransactionCommand(this ApiCommand apiCommand, bool isTransaction = true)
        {
            apiCommand.IsTransactionCommand = isTransaction;
            return apiCommand;
        }
        /// <summary>
        /// Sets IsDefferedCommand straight from the argument, which has no default here, unlike
        /// IsTransactionCommand.
        /// </summary>
        public static ApiCommand IsDeferredCommand(this ApiCommand apiCommand, bool isTransaction)
        {
            apiCommand.IsDefferedCommand = isTransaction;
            return apiCommand;
        }
        public static ApiCommand Adopt(this ApiCommand apiCommand)
        {
            return apiCommand.Operator(CommandOperators.Adopt);
        }
        /// <summary>
        /// The child type becomes the upper-cased parameter key and the child id its value, e.g.
        /// Adopt("Source", "12") adds SOURCE=12. An empty childType adds no parameter, but the
        /// operator is still set.
        /// </summary>
        public static ApiCommand Adopt(this ApiCommand apiCommand, string childType, string id)
        {
            return apiCommand.Operator(CommandOperators.Adopt).AddParameter(childType, id);
        }
        /// <summary>
        /// The single-string overload is the scene form: its argument goes to SCENEID, not to a
        /// child key.
        /// </summary>
        public static ApiCommand Adopt(this ApiCommand apiCommand, string sceneId)
        {
            return apiCommand.Operator(CommandOperators.Adopt).AddParameter("SCENEID", sceneId);
        }
        public static ApiCommand Adopt(this ApiCommand apiCommand, string childType, string id, string sceneId)
        {
            return apiCommand.Operator(CommandOperators.Adopt).AddParameter(childType, id).AddParameter("SCENEID", sceneId);
        }
        public static ApiCommand Release(this ApiCommand apiCommand)
        {
            return apiCommand.Operator(CommandOperators.Release);
        }
        /// <summary>
        /// Mirrors the Adopt overloads with the Release operator: the child type becomes the key
        /// and the child id its value, or the single string becomes SCENEID.
        /// </summary>
        public static ApiCommand Release(this ApiCommand apiCommand, string childType, string id)
        {
            return apiCommand.Operator(CommandOperators.Release).AddParameter(childType, id);
        }
        public static ApiCommand Release(this ApiCommand apiCommand, string sceneId)
        {
            return apiCommand.Operator(CommandOperators.Release).AddParameter("SCENEID", sceneId);
        }
        public static ApiCommand Release(this ApiCommand apiCommand, string childType, string id, string sceneId)
        {
            return apiCommand.Operator(CommandOperators.Release).AddParameter(childType, id).AddParameter("SCENEID", sceneId);
        }
        public static ApiCommand Query(this ApiCommand apiCommand)
        {
            return apiCommand.Operator(CommandOperators.Query);
        }
        /// <summary>
        /// Sets the Query operator together with an Id. The other operator shorthands leave Id
        /// untouched.
        /// </summary>
        public static ApiCommand Query(this ApiCommand apiCommand, string id)
        {
            return apiCommand.Operator(CommandOperators.Query).ID(id);
        }
        /// <summary>
        /// Security sets only the command string. Login, Logout, StartBatch and StopBatch set only
        /// Id to a fixed verb and leave the command string to another call in the chain, e.g.
        /// apiCommand.Security().Login().Username(u).Password(p).
        /// </summary>
        public static ApiCommand Security(this ApiCommand apiCommand)
        {
            return apiCommand.Command(CommandStrings.Security);
        }
        public static ApiCommand Login(this ApiCommand apiCommand)
        {
            return apiCommand.ID("LOGIN");
        }
        public static ApiCommand Logout(this ApiCommand apiCommand)
        {
            return apiCommand.ID("LOGOUT");
        }
        /// <summary>
        /// Stored as USERNAME and PASSWORD, because AddParameter upper-cases every key.
        /// </summary>
        public static ApiCommand Username(this ApiCommand apiCommand, string username)
        {
            return apiCommand.AddParameter("Username", username);
        }
        public static ApiCommand Password(this ApiCommand apiCommand, string password)
        {
            return apiCommand.AddParameter("Password", password);
        }
        public static ApiCommand StartBatch(this ApiCommand apiCommand)
        {
            return apiCommand.ID("STARTBATCH");
        }
        public static ApiCommand StopBatch(this ApiCommand apiCommand)
        {
            return apiCommand.ID("STOPBATCH");
        }
    }
}
