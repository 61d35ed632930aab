namespace csLTDMC;

public partial class LTDMC
{
}
