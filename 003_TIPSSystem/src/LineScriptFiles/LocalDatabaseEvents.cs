namespace TIPSSystem.LineScriptFiles
{
}
