// Stand-in for the host program's operations on its data model: application files, topology
// files and worksheets, models and MCD files, the harness calculation. Plain: each answer is
// computed from the data and the files it is given; bad or missing input gives Result.Error.
// Not the real operations. File formats: see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using TorneTec.ConfigurationDesk.DataAccess;
using TorneTec.DataAccessOperations;
using TorneTec.Hbc.Data;

namespace TorneTec.ConfigurationDesk.Operations
{
    public static class Application
    {
        /// <summary>
        /// Reads an application file written by Save.
        /// </summary>
        public static Access Load(string path)
        {
            XElement root;
            using (Stream stream = File.OpenRead(path))
            {
                root = XElement.Load(stream);
            }
            Access acc = new Access();
            MetaInfoAspect meta = acc.MetaInfoAspect;
            meta.Name = (string)root.Attribute("Name");
            meta.BaseDirectory = (string)root.Attribute("BaseDirectory");
            foreach (XElement resource in root.Elements("Resource"))
            {
                object x = meta.AddAssociatedResource();
                foreach (XAttribute a in resource.Attributes())
                {
                    meta.AttachAssociatedResourceData(x, a.Name.LocalName, a.Value);
                }
            }
            foreach (XElement relation in root.Elements("Relation"))
            {
                acc.DataAspect.GetRelationAccessor((string)relation.Attribute("Name"))
                    .Add(relation.Elements("Node").Select(Node.FromXml).ToArray());
            }
            meta.changed = meta.resourcesChanged = false;
            return acc;
        }

        /// <summary>
        /// A new application with one executable application.
        /// </summary>
        public static Access Create()
        {
            Access acc = new Access();
            Relation.ExecutableApplications(acc).Add(new Node("ExecutableApplication"));
            return acc;
        }

        /// <summary>
        /// Writes meta information, associated resources and every relation as XML.
        /// </summary>
        public static IResult Save(Access acc, string path)
        {
            MetaInfoAspect meta = acc.MetaInfoAspect;
            var root = new XElement("Application",
                new XAttribute("Name", meta.Name ?? ""), new XAttribute("BaseDirectory", meta.BaseDirectory ?? ""),
                meta.AssociatedResources.Select(r => new XElement("Resource",
                    ((Dictionary<string, string>)r).Select(v => new XAttribute(v.Key, v.Value ?? "")))),
                acc.DataAspect.Relations.Select(r => new XElement("Relation", new XAttribute("Name", r.Key),
                    r.Value.TopNodes.Select(n => ((Node)n).ToXml()))));
            try
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                using (Stream stream = File.Create(path))
                {
                    root.Save(stream);
                }
                return Result.Ok;
            }
            catch (Exception)
            {
                return Result.Error;
            }
        }

        /// <summary>
        /// Drops every listener of the released application.
        /// </summary>
        public static void Release(Access acc)
        {
            acc.TransactionAspect.Release();
            foreach (RelationAccessor relation in acc.DataAspect.Relations.Values)
            {
                relation.Release();
            }
        }

        public static IResult RemoveDeviceTopology(Access acc)
        {
            return TopologyFile.Clear(acc, "DeviceBlocks");
        }

        public static IResult RemoveModelTopology(Access acc)
        {
            return TopologyFile.Clear(acc, "Models");
        }

        public static IResult RemoveHardwareTopology(Access acc)
        {
            return TopologyFile.Clear(acc, "HardwareSystems");
        }

        public static IResult RemoveExternalCableHarness(Access acc)
        {
            return TopologyFile.Clear(acc, "Links");
        }
    }

    public static class ApplicationData
    {
        /// <summary>
        /// Reads any topology file into the relation its root element names.
        /// </summary>
        public static IResult Import(Access acc, Stream stream)
        {
            return TopologyFile.Read(acc, stream, null);
        }
    }

    public static class ImportExport
    {
        public static IResult ImportDeviceTopologyXls(Access acc, string fileName)
        {
            return TopologyFile.ReadSheet(acc, "DeviceBlocks", fileName);
        }

        public static IResult ExportDeviceTopology(Access acc, Stream stream)
        {
            return TopologyFile.Write(acc, "DeviceTopology", stream);
        }

        public static IResult ExportDeviceTopologyXls(Access acc, string fileName)
        {
            return TopologyFile.WriteSheet(acc, "DeviceBlocks", fileName);
        }

        public static IResult ExportModelTopology(Access acc, Stream stream)
        {
            return TopologyFile.Write(acc, "ModelTopology", stream);
        }

        public static IResult ExportHardwareTopology(Access acc, Stream stream)
        {
            return TopologyFile.Write(acc, "HardwareTopology", stream);
        }

        public static IResult ExportExternalCableHarness(Access acc, Stream stream)
        {
            return TopologyFile.Write(acc, "ExternalCableHarness", stream);
        }

        public static IResult ExportExternalWiringXls(Access acc, string fileName)
        {
            return TopologyFile.WriteSheet(acc, "Links", fileName);
        }
    }

    public static class Model
    {
        private const string SimulinkRole = "SimulinkModelImplementation";

        public static IEnumerable<string> GetExternalSourceUrlsFromModels(Access acc)
        {
            return Models(acc).TopNodes.Select(m => ((Node)m).Get("ExternalSourceUrl")).Where(u => u != null).ToList();
        }

        /// <summary>
        /// Reads model topology files only.
        /// </summary>
        public static IResult ImportMtfx(Access acc, Stream stream)
        {
            return TopologyFile.Read(acc, stream, "ModelTopology");
        }

        /// <summary>
        /// Adds one model for the model file, its path as the external source URL.
        /// </summary>
        public static Pair<IResult, IEnumerable<IObjectBase>> ImportMdl(Access acc, string filePath)
        {
            if (!File.Exists(filePath))
            {
                return Failed();
            }
            Node model = NewModel(filePath);
            Models(acc).Add(model);
            return new Pair<IResult, IEnumerable<IObjectBase>>(Result.Ok, new IObjectBase[] { model });
        }

        /// <summary>
        /// Reads an MCD file (one model file a line), stores its URL, absolute and relative to the
        /// base directory, on the executable application and adds its models.
        /// </summary>
        public static Pair<IResult, IEnumerable<IObjectBase>> LoadMcd(Access acc, string filePath)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(filePath);
            }
            catch (Exception)
            {
                return Failed();
            }
            Node[] models = lines.Where(l => l.Trim() != "").Select(l => NewModel(l.Trim())).ToArray();
            Node app = (Node)Relation.ExecutableApplications(acc).TopNodes.FirstOrDefault();
            if (models.Length == 0 || app == null)
            {
                return Failed();
            }
            string baseDirectory = acc.MetaInfoAspect.BaseDirectory + @"\";
            app.Values["ModelCommunicationDescriptionUrl"] = filePath;
            app.Values["ModelCommunicationDescriptionRelativeUrl"] =
                filePath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase) ? filePath.Substring(baseDirectory.Length) : filePath;
            Models(acc).Add(models);
            return new Pair<IResult, IEnumerable<IObjectBase>>(Result.Ok, models);
        }

        /// <summary>
        /// Reads the stored MCD file again in place of the current models.
        /// </summary>
        public static Pair<IResult, IEnumerable<IObjectBase>> ReloadMcd(Access acc)
        {
            Node app = (Node)Relation.ExecutableApplications(acc).TopNodes.FirstOrDefault();
            string url = app == null ? null : app.Get("ModelCommunicationDescriptionUrl");
            if (String.IsNullOrEmpty(url) || !File.Exists(url))
            {
                return Failed();
            }
            Models(acc).Clear();
            return LoadMcd(acc, url);
        }

        public static IResult ClearMcd(Access acc)
        {
            Node app = (Node)Relation.ExecutableApplications(acc).TopNodes.FirstOrDefault();
            if (app == null)
            {
                return Result.Error;
            }
            app.Values.Remove("ModelCommunicationDescriptionUrl");
            app.Values.Remove("ModelCommunicationDescriptionRelativeUrl");
            return Result.Ok;
        }

        public static IResult SetInitCommand(Access acc, IObjectBase model, string command)
        {
            ((Node)model).Values["InitCommand"] = command ?? "";
            return Result.Ok;
        }

        /// <summary>
        /// Fails when the model's file is gone.
        /// </summary>
        public static IResult AnalyzeModelAndTaskSources(Access acc, IObjectBase model)
        {
            string url = ((Node)model).Get("ExternalSourceUrl");
            if (url == null || !File.Exists(url))
            {
                return Result.Error;
            }
            ((Node)model).Values["Analyzed"] = "True";
            return Result.Ok;
        }

        public static IResult RunForAllSimulinkModels(Access acc, Functor<Access, IObjectBase, IResult> operation)
        {
            IDataAccessor<bool> isSimulink = DataAccessor.IsOfRole(acc, SimulinkRole);
            List<IResult> results = Models(acc).TopNodes.Where(isSimulink.GetValue).Select(m => operation(acc, m)).ToList();
            return results.All(r => r.Succeeded) ? Result.Ok : Result.Error;
        }

        private static RelationAccessor Models(Access acc)
        {
            return acc.DataAspect.GetRelationAccessor("Models");
        }

        private static Node NewModel(string filePath)
        {
            return new Node(System.IO.Path.GetFileNameWithoutExtension(filePath))
                .With("ExternalSourceUrl", filePath).With("Role", SimulinkRole);
        }

        private static Pair<IResult, IEnumerable<IObjectBase>> Failed()
        {
            return new Pair<IResult, IEnumerable<IObjectBase>>(Result.Error, new IObjectBase[0]);
        }
    }

    public static class ExternalWiring
    {
        /// <summary>
        /// Makes one link for each device block to the first hardware system; fails when the
        /// device or the hardware topology is empty.
        /// </summary>
        public static IResult Calculate(Access acc)
        {
            List<IObjectBase> devices = acc.DataAspect.GetRelationAccessor("DeviceBlocks").TopNodes.ToList();
            IObjectBase hardware = acc.DataAspect.GetRelationAccessor("HardwareSystems").TopNodes.FirstOrDefault();
            if (devices.Count == 0 || hardware == null)
            {
                return Result.Error;
            }
            RelationAccessor links = acc.DataAspect.GetRelationAccessor("Links");
            links.Clear();
            links.Add(devices.Select(d => new Node(d + "-" + hardware)
                .With("Device", d.ToString()).With("Hardware", hardware.ToString())).ToArray());
            return Result.Ok;
        }
    }

    /// <summary>
    /// Topology files are XML whose root names the topology; worksheets are tab-separated text
    /// with a header row, one top node a row.
    /// </summary>
    internal static class TopologyFile
    {
        private static readonly Dictionary<string, string> relations = new Dictionary<string, string>
        {
            { "DeviceTopology", "DeviceBlocks" },
            { "ModelTopology", "Models" },
            { "HardwareTopology", "HardwareSystems" },
            { "ExternalCableHarness", "Links" },
        };

        internal static IResult Clear(Access acc, string relation)
        {
            acc.DataAspect.GetRelationAccessor(relation).Clear();
            return Result.Ok;
        }

        internal static IResult Write(Access acc, string topology, Stream stream)
        {
            new XElement(topology, acc.DataAspect.GetRelationAccessor(relations[topology]).TopNodes
                .Select(n => ((Node)n).ToXml())).Save(stream);
            return Result.Ok;
        }

        /// <summary>
        /// Reads a topology file; with a topology given, only a file of that topology.
        /// </summary>
        internal static IResult Read(Access acc, Stream stream, string topology)
        {
            string relation;
            try
            {
                XElement root = XElement.Load(stream);
                if (!relations.TryGetValue(root.Name.LocalName, out relation)
                    || (topology != null && root.Name.LocalName != topology))
                {
                    return Result.Error;
                }
                acc.DataAspect.GetRelationAccessor(relation).Add(root.Elements("Node").Select(Node.FromXml).ToArray());
                return Result.Ok;
            }
            catch (Exception)
            {
                return Result.Error;
            }
        }

        internal static IResult WriteSheet(Access acc, string relation, string fileName)
        {
            List<Node> nodes = acc.DataAspect.GetRelationAccessor(relation).TopNodes.Cast<Node>().ToList();
            List<string> columns = new[] { "Name" }.Concat(nodes.SelectMany(n => n.Values.Keys)).Distinct().ToList();
            var lines = new[] { String.Join("\t", columns) }
                .Concat(nodes.Select(n => String.Join("\t", columns.Select(c => n.Get(c)))));
            try
            {
                File.WriteAllLines(fileName, lines);
                return Result.Ok;
            }
            catch (Exception)
            {
                return Result.Error;
            }
        }

        internal static IResult ReadSheet(Access acc, string relation, string fileName)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(fileName).Where(l => l.Trim() != "").ToArray();
            }
            catch (Exception)
            {
                return Result.Error;
            }
            string[] columns = lines.Length > 0 ? lines[0].Split('\t') : new string[0];
            string[][] rows = lines.Skip(1).Select(l => l.Split('\t')).ToArray();
            if (!columns.Contains("Name") || rows.Any(r => r.Length != columns.Length))
            {
                return Result.Error;
            }
            acc.DataAspect.GetRelationAccessor(relation).Add(rows.Select(r =>
            {
                Node node = new Node(null);
                for (int i = 0; i < columns.Length; i++)
                {
                    node.Values[columns[i]] = r[i];
                }
                return node;
            }).ToArray());
            return Result.Ok;
        }
    }
}

namespace TorneTec.ConfigurationDesk.DataAccess
{
    public static class Relation
    {
        public static RelationAccessor ToProviders(Access acc)
        {
            return acc.DataAspect.GetRelationAccessor("Providers");
        }

        public static RelationAccessor ExecutableApplications(Access acc)
        {
            return acc.DataAspect.GetRelationAccessor("ExecutableApplications");
        }
    }

    public static class DataAccessor
    {
        public static IDataAccessor<bool> IsOfRole(Access acc, string role)
        {
            return new ValueAccessor<bool>(o => ((Node)o).Get("Role") == role);
        }

        public static IDataAccessor<T> ModelCommunicationDescriptionUrl<T>(Access acc)
        {
            return acc.DataAspect.GetDataAccessor<T>("ModelCommunicationDescriptionUrl");
        }

        public static IDataAccessor<T> ModelCommunicationDescriptionRelativeUrl<T>(Access acc)
        {
            return acc.DataAspect.GetDataAccessor<T>("ModelCommunicationDescriptionRelativeUrl");
        }
    }
}
