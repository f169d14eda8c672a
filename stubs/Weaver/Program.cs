// Stand-in for FishNet's code generation: each [ServerRpc] method first calls RpcToServer.
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

using var assembly = AssemblyDefinition.ReadAssembly(args[0], new ReaderParameters { ReadWrite = true, ReadSymbols = true });
ModuleDefinition module = assembly.MainModule;
MethodDefinition toServer = module.GetType("FishNet.Object.NetworkBehaviour").Methods.First(m => m.Name == "RpcToServer");
var rpcs = module.GetTypes().SelectMany(t => t.Methods).Where(m => m.CustomAttributes.Any(a => a.AttributeType.Name == "ServerRpcAttribute")
    && !m.Body.Instructions.Any(i => i.Operand == toServer)).ToList();
foreach (MethodDefinition method in rpcs) {
    ILProcessor il = method.Body.GetILProcessor();
    Instruction body = method.Body.Instructions[0];
    void Put(Instruction i) => il.InsertBefore(body, i);
    Put(il.Create(OpCodes.Ldarg_0));
    Put(il.Create(OpCodes.Ldstr, method.Name));
    Put(il.Create(OpCodes.Ldc_I4, method.Parameters.Count));
    Put(il.Create(OpCodes.Newarr, module.TypeSystem.Object));
    foreach (ParameterDefinition p in method.Parameters) {
        Put(il.Create(OpCodes.Dup));
        Put(il.Create(OpCodes.Ldc_I4, p.Index));
        Put(il.Create(OpCodes.Ldarg, p));
        if (p.ParameterType.IsValueType) Put(il.Create(OpCodes.Box, p.ParameterType));
        Put(il.Create(OpCodes.Stelem_Ref));
    }
    // Unlike FishNet's weaver, which writes the arguments into a network message, this passes them
    // boxed to RpcToServer and returns early when it yields true.
    Put(il.Create(OpCodes.Call, toServer));
    Put(il.Create(OpCodes.Brfalse, body));
    Put(il.Create(OpCodes.Ret));
}
if (rpcs.Any()) assembly.Write(new WriterParameters { WriteSymbols = true });
