// Stand-in for the CAD host's DentalData.AbutmentDesign, a named abutment shape design.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DentalData;

public class AbutmentDesign
{
    public AbutmentDesign()
    {
    }

    public AbutmentDesign(AbutmentDesign other)
    {
        if (other == null)
            return;
        Name = other.Name;
        DisplayName = other.DisplayName;
        IsCustomDesign = other.IsCustomDesign;
        Parameters = other.Parameters.Select(p => new AbutmentDesignParameter(p.Name, p.Visible, p.Value, p.Min, p.Max, p.Decimals)).ToList();
    }

    public string Name { get; set; }

    public string DisplayName { get; set; }

    public bool IsCustomDesign { get; set; }

    public List<AbutmentDesignParameter> Parameters { get; set; } = new List<AbutmentDesignParameter>();

    public AbutmentDesignParameter GetParameter(string name) => Parameters.FirstOrDefault(p => p.Name == name);

    public void AddParameter(AbutmentDesignParameter parameter) => Parameters.Add(parameter);

    // Null when the design has no parameter of that name.
    public double? GetParameterValue(string name) => GetParameter(name)?.Value;

    // Plain text: one "key=value" line per property and one "Parameter=" line per parameter.
    public string ExportToString()
    {
        var writer = new StringWriter(CultureInfo.InvariantCulture);
        writer.WriteLine("Name=" + Name);
        writer.WriteLine("DisplayName=" + DisplayName);
        writer.WriteLine("IsCustomDesign=" + IsCustomDesign);
        foreach (var p in Parameters)
        {
            writer.WriteLine(FormattableString.Invariant($"Parameter={p.Name};{p.Visible};{p.Value:R};{p.Min:R};{p.Max:R};{p.Decimals}"));
        }
        return writer.ToString();
    }

    public static AbutmentDesign LoadFromExportString(string text)
    {
        if (string.IsNullOrEmpty(text))
            return null;
        var design = new AbutmentDesign();
        foreach (var line in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = line.IndexOf('=');
            if (eq < 0)
                continue;
            string key = line.Substring(0, eq);
            string value = line.Substring(eq + 1);
            switch (key)
            {
                case "Name": design.Name = value; break;
                case "DisplayName": design.DisplayName = value; break;
                case "IsCustomDesign": design.IsCustomDesign = bool.Parse(value); break;
                case "Parameter":
                    var f = value.Split(';');
                    design.AddParameter(new AbutmentDesignParameter(f[0], bool.Parse(f[1]),
                        double.Parse(f[2], CultureInfo.InvariantCulture), double.Parse(f[3], CultureInfo.InvariantCulture),
                        double.Parse(f[4], CultureInfo.InvariantCulture), int.Parse(f[5], CultureInfo.InvariantCulture)));
                    break;
            }
        }
        return design;
    }

    public class AbutmentDesignParameter
    {
        public AbutmentDesignParameter(string name, bool visible, double value, double min, double max, int decimals)
        {
            Name = name;
            Visible = visible;
            Value = value;
            Min = min;
            Max = max;
            Decimals = decimals;
        }

        public string Name { get; set; }
        public bool Visible { get; set; }
        public double Value { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public int Decimals { get; set; }
    }
}
