// Stand-in for Mount & Blade II: Bannerlord's API (TaleWorlds.Engine, its screens and the Gauntlet UI): a movie is the module's
// prefab bound to its view model, printed as text instead of drawn; it runs only the commands that the prefab binds.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;

namespace TaleWorlds.Engine
{
    public static class Utilities
    {
        public static readonly List<string> ModuleFolders = new List<string>(); // the loaded modules, where GUI/ is looked up
    }
}

namespace TaleWorlds.Engine.Screens
{
    public class ScreenBase
    {
        public List<GauntletLayer> Layers { get; } = new List<GauntletLayer>();
        public void AddLayer(GauntletLayer layer) => Layers.Add(layer);
        public void RemoveLayer(GauntletLayer layer) => Layers.Remove(layer);
    }

    public static class ScreenManager
    {
        public static ScreenBase TopScreen { get; set; }
        public static GauntletLayer FocusedLayer { get; private set; }
        public static void TrySetFocus(GauntletLayer layer) => FocusedLayer = layer;
    }

    public class InputRestrictions
    {
        public bool IsRestricted { get; private set; }
        /// <summary>
        /// The game's version also takes mouse visibility and an input usage mask; here it only
        /// sets a flag.
        /// </summary>
        public void SetInputRestrictions() => IsRestricted = true;
        public void ResetInputRestrictions() => IsRestricted = false;
    }
}

namespace TaleWorlds.Engine.GauntletUI
{
    public class GauntletLayer
    {
        /// <summary>
        /// Both arguments are ignored here; in the game, localOrder sets where the layer sits among
        /// the screen's layers.
        /// </summary>
        public GauntletLayer(int localOrder, string categoryId = "GauntletLayer") { }

        public Screens.InputRestrictions InputRestrictions { get; } = new Screens.InputRestrictions();
        public bool IsFocusLayer { get; set; }
        public GauntletMovie Movie { get; private set; }

        /// <summary>
        /// The game draws the movie and routes input to its widgets; here the prefab is only turned
        /// into text, and a movie that no module folder holds throws FileNotFoundException.
        /// </summary>
        public GauntletMovie LoadMovie(string movieName, ViewModel dataSource)
        {
            string prefab = Utilities.ModuleFolders.Select(folder => Path.Combine(folder, "GUI", "Prefabs", movieName + ".xml")).FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("No module has the movie " + movieName + " in GUI/Prefabs");
            Dictionary<string, string> brushes = Utilities.ModuleFolders.Select(folder => Path.Combine(folder, "GUI", "Brushes")).Where(Directory.Exists)
                .SelectMany(folder => Directory.GetFiles(folder, "*.xml")).SelectMany(file => XElement.Load(file).Elements("Brush"))
                .ToDictionary(brush => (string)brush.Attribute("Name"), brush => (string)brush.Descendants("BrushLayer").First().Attribute("Color"));
            return Movie = new GauntletMovie(XElement.Load(prefab), dataSource, brushes);
        }

        public void ReleaseMovie(GauntletMovie movie)
        {
            // Only the reference is dropped here; the game also releases the movie's widgets.
            if (Movie == movie)
            {
                Movie = null;
            }
        }
    }
}

namespace TaleWorlds.GauntletUI.Data
{
    public class GauntletMovie
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly XElement _prefab;
        private readonly object _dataSource;
        private readonly Dictionary<string, string> _brushes;

        internal GauntletMovie(XElement prefab, object dataSource, Dictionary<string, string> brushes)
        {
            _prefab = prefab;
            _dataSource = dataSource;
            _brushes = brushes;
        }

        private IEnumerable<(XElement, object, int)> AllWidgets => Widgets(_prefab.Element("Window").Elements().First(), _dataSource, 0);

        // Each widget a line, indented by its depth, with its attributes and their bound values.
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach ((XElement widget, object context, int depth) in AllWidgets)
            {
                IEnumerable<string> attributes = widget.Attributes().Where(a => a.Name != "DataSource").Select(a => a.Name + "=\"" + Value(a, context) + "\"");
                text.AppendLine(new string(' ', 2 * depth) + string.Join(" ", new[] { widget.Name.LocalName }.Concat(attributes)));
            }
            return text.ToString();
        }

        // Runs the view model method that a widget binds to this command; a disabled widget takes no click.
        public bool ExecuteCommand(string command)
        {
            foreach ((XElement widget, object context, int depth) in AllWidgets)
            {
                XAttribute binding = widget.Attributes().FirstOrDefault(a => a.Name.LocalName.StartsWith("Command.") && a.Value == command);
                XAttribute enabled = widget.Attribute("IsEnabled");
                if (binding != null && !(binding.Name == "Command.Click" && enabled != null && !(bool)Value(enabled, context)))
                {
                    context.GetType().GetMethod(command, Members).Invoke(context, null);
                    return true;
                }
            }
            return false;
        }

        private static IEnumerable<(XElement, object, int)> Widgets(XElement widget, object context, int depth)
        {
            string source = (string)widget.Attribute("DataSource");
            if (source != null)
            {
                context = Property(context, source.Trim('{', '}'));
            }
            yield return (widget, context, depth);
            XElement template = widget.Element("ItemTemplate");
            IEnumerable<(XElement, object, int)> children = template != null
                ? ((IEnumerable)context).Cast<object>().SelectMany(item => Widgets(template.Elements().First(), item, depth + 1))
                : widget.Elements("Children").Elements().SelectMany(child => Widgets(child, context, depth + 1));
            foreach ((XElement, object, int) child in children)
            {
                yield return child;
            }
        }

        private object Value(XAttribute attribute, object context)
        {
            if (!attribute.Value.StartsWith("@"))
            {
                return attribute.Value;
            }
            // Bound values are read when the text is built, not pushed to widgets on
            // PropertyChanged as the game does.
            object value = Property(context, attribute.Value.Substring(1));
            return attribute.Name == "Brush" ? value + " " + (_brushes.TryGetValue((string)value, out string color) ? color : "(no such brush)") : value;
        }

        private static object Property(object context, string name) => context.GetType().GetProperty(name, Members).GetValue(context);
    }
}
