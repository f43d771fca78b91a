// Стенд-ин ReactiveUI.Fody: атрибут [Reactive] и ткач Fody, который превращает сеттер такого свойства
// в вызов IReactiveObjectExtensions.RaiseAndSetIfChanged для его поля.
using System;
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>Свойство, которое сообщает ReactiveUI о своём изменении.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute { }
}

/// <summary>Ткач ReactiveUI для Fody.</summary>
public class ModuleWeaver : BaseModuleWeaver
{
    public override IEnumerable<string> GetAssembliesForScanning() { yield return "ReactiveUI"; }

    public override void Execute()
    {
        var raise = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
            .Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));
        // Every type in the module is scanned here, whereas ReactiveUI.Fody weaves [Reactive]
        // properties only in types that implement IReactiveObject.
        foreach (var type in ModuleDefinition.GetTypes())
        foreach (var property in type.Properties.Where(p => p.CustomAttributes.Any(a => a.AttributeType.Name == "ReactiveAttribute")))
        {
            var field = type.Fields.Single(f => f.Name == $"<{property.Name}>k__BackingField");
            var call = new GenericInstanceMethod(raise) { GenericArguments = { type, property.PropertyType } };
            var body = property.SetMethod.Body;
            body.Instructions.Clear();
            var il = body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, field);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, call);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
        }
    }
}
