// Joins the processor models to a host container through their bootstrap, then runs three jobs on a jaw made here:
// the MVVM sample processor created from its interface, the tilt-project orientation check and the bridge split axis.
using DentalBaseDotNet;
using DentalData;
using DentalProcessors.Models.Bootstrap;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.Models.Interface.TiltProject.Services;
using Microsoft.Extensions.DependencyInjection;

var services = new ServiceCollection();
new BootstrapModule().Bootstrap(services);
var host = services.BuildServiceProvider();

var scan = new ToothPart(ToothPartType.ScanData) { IsUpper = false };
var t35 = new Tooth(35) { Center = new Vec3(10, 0, 0), AxisMesial = Vec3.AxisX };
var t36 = new Tooth(36) { Center = new Vec3(20, 0, 0), AxisMesial = Vec3.AxisX };
t35.AddPart(scan);

var processor = host.GetRequiredService<IDentalProcessorFactoryService>().CreateProcessor<IMVVMProcessor>();
processor.Teeth = new List<Tooth> { t35 };
processor.RotateScandata(Math.PI / 2);
Console.WriteLine($"{processor.GetType().Name} rotated the scan: x axis -> {scan.MatrixToWorld.MultDirMatrix(Vec3.AxisX)}");

var (reorient, matrix) = host.GetRequiredService<ITiltProjectOrientationCheckerService>().VerifyScanOrientation(new List<ToothPart> { scan }, Vec3.AxisY);
Console.WriteLine($"Lower scan with occlusal axis {Vec3.AxisY}: reorient {reorient}, occlusal axis afterwards {matrix.MultDirMatrix(Vec3.AxisY)}");

var split = host.GetRequiredService<IBridgeSplitAxisService>().CenterLocationAndAxisBetweenTeeth(t35, t36);
Console.WriteLine($"Bridge splitter between 35 and 36: at {split?.center}, side axis {split?.axis}");
