namespace WarpMapMaker2
{
}
