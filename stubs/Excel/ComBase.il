// Stand-in for Microsoft Excel: the [ComImport] base of the Excel stand-in's objects, so that Mono treats them as COM objects
// (ExcelToExport.Dispose releases them with Marshal.ReleaseComObject). Written in IL: a C# [ComImport] base makes Mono warn.
.assembly extern mscorlib { .publickeytoken = (B7 7A 5C 56 19 34 E0 89) .ver 4:0:0:0 }
.assembly ExcelComBase { .ver 1:0:0:0 }
.module ExcelComBase.dll
.class public auto ansi import beforefieldinit Microsoft.Office.Interop.Excel.ComBase extends [mscorlib]System.Object
{
  .custom instance void [mscorlib]System.Runtime.InteropServices.GuidAttribute::.ctor(string) = ( 01 00 24 32 38 46 34 35 43 30 41 2D 37 46 34 36 2D 34 34 39 35 2D 42 46 43 32 2D 41 39 31 38 38 45 42 46 44 31 30 34 00 00 )
  .method public hidebysig specialname rtspecialname instance void .ctor() cil managed
  {
    ldarg.0
    call instance void [mscorlib]System.Object::.ctor()
    ret
  }
}
