// Stand-in for MonoGame's effect compiler (mgfxc) under Wine, whose Direct3D shader compiler can't
// be had here. Run by stubs/wine64 as: dotnet run --file EffectCompiler.cs -- IN.fx OUT.
// Debian's glslang (HLSL to SPIR-V) and spirv-cross (SPIR-V to GLSL 1.20, globals flattened into
// one vec4 array) do the compiling; this writes the MGFX version 10 OpenGL effect that MonoGame
// 3.8.3 reads. It handles what src/Content/MandelbrotJulia.fx uses: float and int globals, no
// samplers, and techniques whose passes name a vertex and a pixel shader.
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

var source = File.ReadAllText(args[0]);
var techniqueBlock = new Regex(@"technique\s+(\w+)\s*\{((?:[^{}]|\{[^{}]*\})*)\}");
// glslang takes no technique blocks, and flattening needs every global to be float-based.
var hlsl = Regex.Replace(techniqueBlock.Replace(source, ""), @"^int\b", "float", RegexOptions.Multiline);
var work = Directory.CreateTempSubdirectory().FullName;
File.WriteAllText(Path.Combine(work, "effect.hlsl"), hlsl);

string Run(string tool, string arguments)
{
    var process = Process.Start(new ProcessStartInfo(tool, arguments) { WorkingDirectory = work, RedirectStandardOutput = true })!;
    var output = process.StandardOutput.ReadToEnd();
    process.WaitForExit();
    if (process.ExitCode != 0)
    {
        Console.Error.WriteLine(output);
        Environment.Exit(1);
    }
    return output;
}

var shaders = new List<(bool IsVertex, string Entry)>();
var techniques = new List<(string Name, List<(string Name, int Vertex, int Pixel)> Passes)>();
foreach (Match technique in techniqueBlock.Matches(source))
{
    var passes = new List<(string, int, int)>();
    foreach (Match pass in Regex.Matches(technique.Groups[2].Value, @"pass\s+(\w+)\s*\{([^{}]*)\}"))
    {
        int Shader(bool isVertex)
        {
            var entry = Regex.Match(pass.Groups[2].Value, (isVertex ? "Vertex" : "Pixel") + @"Shader\s*=\s*compile\s+\w+\s+(\w+)").Groups[1].Value;
            if (!shaders.Contains((isVertex, entry)))
                shaders.Add((isVertex, entry));
            return shaders.IndexOf((isVertex, entry));
        }
        passes.Add((pass.Groups[1].Value, Shader(true), Shader(false)));
    }
    techniques.Add((technique.Groups[1].Value, passes));
}

var glsl = new List<string>();
foreach (var (isVertex, entry) in shaders)
{
    Run("glslangValidator", $"-D -V -S {(isVertex ? "vert" : "frag")} -e {entry} -o {entry}.spv effect.hlsl");
    glsl.Add(Run("spirv-cross", $"--version 120 --flatten-ubo --no-420pack-extension {entry}.spv"));
}

// glslang keeps every global in each shader's $Global block, so one shader's layout serves all.
var types = JsonDocument.Parse(Run("spirv-cross", $"{shaders[0].Entry}.spv --reflect")).RootElement.GetProperty("types");
var globals = types.EnumerateObject().First(type => type.Value.GetProperty("name").GetString() == "$Global").Value.GetProperty("members");

// The parameters in the order of the globals, shaped by their HLSL types.
var parameters = new List<(string Name, int Offset, int Class, int Type, int Rows, int Columns)>();
foreach (var member in globals.EnumerateArray())
{
    var name = member.GetProperty("name").GetString()!;
    var type = Regex.Match(source, @"^(float|int)(\d?)x?(\d?)\s+" + name + @"\s*;", RegexOptions.Multiline).Groups;
    // float is 1x1, floatN is 1xN and floatRxC is RxC.
    var (rows, columns) = type[2].Value == "" ? (1, 1)
        : type[3].Value == "" ? (1, int.Parse(type[2].Value))
        : (int.Parse(type[2].Value), int.Parse(type[3].Value));
    int parameterClass = rows > 1 ? 2 : columns > 1 ? 1 : 0;
    parameters.Add((name, member.GetProperty("offset").GetInt32(), parameterClass, type[1].Value == "int" ? 2 : 3, rows, columns));
}

var body = new MemoryStream();
var writer = new BinaryWriter(body);
writer.Write(1);
writer.Write("_Global");
writer.Write((short)((parameters.Max(p => p.Offset + 4 * p.Rows * p.Columns) + 15) / 16 * 16));
writer.Write(parameters.Count);
for (var i = 0; i < parameters.Count; i++)
{
    writer.Write(i);
    writer.Write((ushort)parameters[i].Offset);
}

writer.Write(shaders.Count);
var usages = new[] { "POSITION", "COLOR", "TEXCOORD" };
for (var s = 0; s < shaders.Count; s++)
{
    writer.Write(shaders[s].IsVertex);
    var code = Encoding.ASCII.GetBytes(glsl[s]);
    writer.Write(code.Length);
    writer.Write(code);
    writer.Write((byte)0);
    var usesGlobals = glsl[s].Contains("_Global");
    writer.Write((byte)(usesGlobals ? 1 : 0));
    if (usesGlobals)
        writer.Write((byte)0);
    // Vertex attributes keep the HLSL parameter names; usage and index come from the semantics.
    var signature = Regex.Match(source, shaders[s].Entry + @"\s*\(([^)]*)\)").Groups[1].Value;
    var attributes = shaders[s].IsVertex
        ? Regex.Matches(signature, @"(?<!out\s+\w+\s+)\b(\w+)\s*:\s*([A-Z]+)(\d*)").ToList() : [];
    writer.Write((byte)attributes.Count);
    foreach (var attribute in attributes)
    {
        writer.Write(attribute.Groups[1].Value);
        writer.Write((byte)Array.IndexOf(usages, attribute.Groups[2].Value));
        writer.Write(byte.Parse("0" + attribute.Groups[3].Value));
        writer.Write((short)0);
    }
}

writer.Write(parameters.Count);
foreach (var parameter in parameters)
{
    writer.Write((byte)parameter.Class);
    writer.Write((byte)parameter.Type);
    writer.Write(parameter.Name);
    writer.Write("");
    writer.Write(0);
    writer.Write((byte)parameter.Rows);
    writer.Write((byte)parameter.Columns);
    writer.Write(0);
    writer.Write(0);
    for (var i = 0; i < parameter.Rows * parameter.Columns; i++)
        writer.Write(0f);
}

writer.Write(techniques.Count);
foreach (var (name, passes) in techniques)
{
    writer.Write(name);
    writer.Write(0);
    writer.Write(passes.Count);
    foreach (var pass in passes)
    {
        writer.Write(pass.Name);
        writer.Write(0);
        writer.Write(pass.Vertex);
        writer.Write(pass.Pixel);
        writer.Write(false);
        writer.Write(false);
        writer.Write(false);
    }
}
writer.Write(Encoding.ASCII.GetBytes("MGFX"));

var output = new BinaryWriter(File.Create(args[1]));
output.Write(Encoding.ASCII.GetBytes("MGFX"));
output.Write((byte)10);
output.Write((byte)0);
var bytes = body.ToArray();
output.Write(BitConverter.ToInt32(SHA256.HashData(bytes)));
output.Write(bytes);
output.Close();
Directory.Delete(work, true);
