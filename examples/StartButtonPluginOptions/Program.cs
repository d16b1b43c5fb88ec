using System.Xml.Linq;
using SylaNex.StartButtonPlugin;

// Reads a start button plug-in's options from its XML, as the plug-in host hands them on.
var xml = XElement.Parse("<Plugin><Title>Scan import</Title><Scale>1.5</Scale><Columns>3</Columns><Retries>2</Retries><Side>Right</Side></Plugin>");
IStartButtonPluginOptions options = new XmlStartButtonPluginOptions(xml.Elements());

Console.WriteLine($"Title:   {options.GetOption<string>("Title")}");
Console.WriteLine($"Scale:   {options.GetOption<double>("Scale")}");
Console.WriteLine($"Columns: {options.GetOption<int>("Columns")}");
Console.WriteLine($"Retries: {options.GetOption<int?>("Retries")}");
Console.WriteLine($"Side:    {options.GetOption<ButtonSide>("Side")}");
try
{
    options.GetOption<int>("Rows");
}
catch (ArgumentException e)
{
    Console.WriteLine($"Rows:    {e.Message}");
}

enum ButtonSide { Left, Right }
