/*
 * Runs one command of the plug-in against a simulated device kept in a text file, which also makes
 * it a small driver for the read, write, save and load paths. The device is filled from the file
 * before anything else happens. The view model is then initialized from the device properties, and
 * the data handler is joined to the script and to one node. After that, args[0] chooses the
 * command. Write puts the bank bytes back into the file, so a later run sees the new values.
 */
using System;
using System.Data;
using System.IO;
using CommLayer.Helpers;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using FeatureSrBridgeLoadSpecification;
using NetworkLayout;

/// <summary>
/// Does the host program's part for the plug-in against a simulated device kept in a text file:
/// the bank's bytes in hex on the first line, one Key=Value device property a further line.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        // The file is read before the command is checked, so every command, including an unknown
        // one, needs args[1] to name a readable file.
        string[] lines = File.ReadAllLines(args[1]);
        FeatureSrBridgeLoadSpecification.FeatureSrBridgeLoadSpecification plugin = new FeatureSrBridgeLoadSpecification.FeatureSrBridgeLoadSpecification();
        SimulatedDevice device = new SimulatedDevice();
        FeatureScript script = plugin.GetScript(plugin.FeatureId, device);
        // Only the first bank the script reports is filled from the file; any other bank it uses
        // stays absent from Banks.
        ushort bank = script.UsedMemoryBanks()[0];
        // Removing the spaces lets "20 4E" style text parse; an odd digit count or a non-hex
        // character makes FromHexString throw.
        device.Banks[bank] = Convert.FromHexString(lines[0].Replace(" ", ""));
        for (int i = 1; i < lines.Length; i++)
        {
            // A count of 2 keeps any further '=' inside the value; a line without '=' yields one
            // element, and pair[1] then throws.
            string[] pair = lines[i].Split('=', 2);
            device.Properties[pair[0].Trim()] = pair[1].Trim();
        }

        SrBridgeLoadSpecificationViewModelData model = (SrBridgeLoadSpecificationViewModelData)plugin.GetViewModel(1);
        // This runs before the handler exists, so the TempModel clone the handler takes in its
        // constructor starts from these values.
        plugin.InitializeViewModel(device, model);
        Print("Initialized", model);
        FeatureDataHandlerBase handler = plugin.GetDataHandler(model);
        // Setting Script subscribes the handler, so each later read passes through TempModel into
        // the model; a read before this point would leave the model unchanged.
        handler.Script = script;
        handler.ReadNode = new NetworkNode();
        handler.WriteNode = handler.ReadNode;
        // Failures caught by the handler arrive here as printed text instead of exceptions, so the
        // command can still return 0.
        handler.ErrorMessage += (error, special) => Console.WriteLine("Error: " + error);
        IFileDataHandler fileHandler = (IFileDataHandler)handler;

        switch (args[0])
        {
            case "read":
            {
                handler.ReadConfiguration();
                Print("Device", model);
                return 0;
            }
            case "write":
            {
                // Parsing throws on bad text, and byte.Parse also throws above 255. Setting Value
                // raises Changed, which revalidates the model against each parameter's Min..Max.
                model.PowerLimit.Value = int.Parse(args[2]);
                model.MinimumLampDetectionDimLevel.Value = byte.Parse(args[3]);
                if (!model.IsValid)
                {
                    Console.WriteLine("Not valid: nothing written");
                    return 1;
                }
                // The clone is taken before the write, so the comparison after the read-back
                // checks the bank's contents against what was asked for.
                SrBridgeLoadSpecificationViewModelData written = (SrBridgeLoadSpecificationViewModelData)model.Clone();
                handler.WriteConfiguration();
                handler.ReadConfiguration();
                Print("Device", model);
                Console.WriteLine("Read back equals written: " + model.EqualsViewModelFromDevice(written, true, true));
                lines[0] = BitConverter.ToString(device.Banks[bank]).Replace('-', ' ');
                File.WriteAllLines(args[1], lines);
                return 0;
            }
            case "save":
            {
                handler.ReadConfiguration();
                FeatureData data = fileHandler.GetFeatureData(true);
                if (data.ItemData.Count == 0)
                {
                    return 1;
                }
                DataSet dataSet = new DataSet(plugin.FeatureId);
                foreach (FeatureItemData item in data.ItemData.Values)
                {
                    dataSet.Tables.Add(item.FeatureData);
                }
                // WriteSchema stores the column types alongside the values, so a later load gets
                // the same cell types back.
                dataSet.WriteXml(args[2], XmlWriteMode.WriteSchema);
                Console.WriteLine("Saved to " + args[2]);
                return 0;
            }
            case "load":
            {
                DataSet dataSet = new DataSet();
                dataSet.ReadXml(args[2]);
                // The version and the extension come from the current model, not from the file.
                FeatureData data = new FeatureData(plugin.FeatureId, model.FeatureIdExtension, model.FeatureVersion);
                foreach (DataTable table in dataSet.Tables)
                {
                    data.ItemData.Add(table.TableName, new FeatureItemData { ItemName = table.TableName, FeatureData = table });
                }
                // Following the interface parameter names, this asks to load the configuration but
                // not the enabled flag. The result is returned as a separate model, and the
                // printed values are taken from it.
                FeatureViewModel loaded = fileHandler.SetFeatureData(data, false, true);
                Print("Loaded", loaded);
                Console.WriteLine("Valid: " + loaded.IsValid);
                return 0;
            }
            default:
            {
                Console.WriteLine("Usage: read DEVICE | write DEVICE POWER DIM | save DEVICE FILE | load DEVICE FILE");
                return 2;
            }
        }
    }

    /// <summary>
    /// Lists every parameter in dictionary order, each as its readable name and its invariant text.
    /// </summary>
    private static void Print(string title, FeatureViewModel model)
    {
        Console.WriteLine(title + ":");
        foreach (Parameter parameter in model.Parameters.Values)
        {
            Console.WriteLine("  " + parameter.ReadableName + " = " + parameter.Text);
        }
    }
}
