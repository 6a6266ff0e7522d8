#pragma warning disable CA1416

using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Belverel.DataSync;

/// <summary>
/// Sealed holder for a single static string array; all of its contents are built by the field
/// initializer below.
/// </summary>
internal sealed class StringTable
{
    /// <summary>
    /// A static field initializer fills this array, so each StringLookup.Get call runs once, in
    /// array order, when the StringTable type is first initialized. If any lookup throws, the
    /// runtime reports it as a TypeInitializationException, and every later access to the type
    /// throws again. An entry can only be reached by its position, so inserting or removing a call
    /// shifts the index of every entry after it. The block comment before each call repeats the key
    /// passed to it. The field is public and not readonly, so any code can swap the array or
    /// overwrite an entry.
    /// </summary>
    public static string[] Strings = new string[] {
        /*-85503755*/ StringLookup.Get(-85503755), /*-85503793*/ StringLookup.Get(-85503793), /*-85503780*/ StringLookup.Get(-85503780),
        /*-85503791*/ StringLookup.Get(-85503791), /*-85503836*/ StringLookup.Get(-85503836), /*-85503810*/ StringLookup.Get(-85503810), /*-85503824*/ StringLookup.Get(-85503824), /*-85503868*/ StringLookup.Get(-85503868),
        /*-85503848*/ StringLookup.Get(-85503848), /*-85503640*/ StringLookup.Get(-85503640), /*-85503620*/ StringLookup.Get(-85503620), /*-85503626*/ StringLookup.Get(-85503626), /*-85503673*/ StringLookup.Get(-85503673),
        /*-85503653*/ StringLookup.Get(-85503653), /*-85503699*/ StringLookup.Get(-85503699), /*-85503705*/ StringLookup.Get(-85503705), /*-85503692*/ StringLookup.Get(-85503692), /*-85503730*/ StringLookup.Get(-85503730),
        /*-85503742*/ StringLookup.Get(-85503742), /*-85503723*/ StringLookup.Get(-85503723), /*-85503505*/ StringLookup.Get(-85503505), /*-85503517*/ StringLookup.Get(-85503517), /*-85503500*/ StringLookup.Get(-85503500),
        /*-85503548*/ StringLookup.Get(-85503548), /*-85503521*/ StringLookup.Get(-85503521), /*-85503536*/ StringLookup.Get(-85503536), /*-85503579*/ StringLookup.Get(-85503579), /*-85503567*/ StringLookup.Get(-85503567),
        /*-85503605*/ StringLookup.Get(-85503605), /*-85503586*/ StringLookup.Get(-85503586), /*-85504403*/ StringLookup.Get(-85504403), /*-85504415*/ StringLookup.Get(-85504415), /*-85504393*/ StringLookup.Get(-85504393),
        /*-85504438*/ StringLookup.Get(-85504438), /*-85504420*/ StringLookup.Get(-85504420), /*-85504465*/ StringLookup.Get(-85504465), /*-85504480*/ StringLookup.Get(-85504480), /*-85504458*/ StringLookup.Get(-85504458),
        /*-85504501*/ StringLookup.Get(-85504501), /*-85504487*/ StringLookup.Get(-85504487), /*-85504275*/ StringLookup.Get(-85504275), /*-85504288*/ StringLookup.Get(-85504288), /*-85504267*/ StringLookup.Get(-85504267),
        /*-85504308*/ StringLookup.Get(-85504308), /*-85504319*/ StringLookup.Get(-85504319), /*-85504297*/ StringLookup.Get(-85504297), /*-85504348*/ StringLookup.Get(-85504348), /*-85504327*/ StringLookup.Get(-85504327),
        /*-85504334*/ StringLookup.Get(-85504334), /*-85504384*/ StringLookup.Get(-85504384), /*-85504362*/ StringLookup.Get(-85504362), /*-85504149*/ StringLookup.Get(-85504149), /*-85504139*/ StringLookup.Get(-85504139),
        /*-85504187*/ StringLookup.Get(-85504187), /*-85504174*/ StringLookup.Get(-85504174), /*-85504222*/ StringLookup.Get(-85504222), /*-85504202*/ StringLookup.Get(-85504202), /*-85504255*/ StringLookup.Get(-85504255),
        /*-85504235*/ StringLookup.Get(-85504235), /*-85504018*/ StringLookup.Get(-85504018), /*-85504030*/ StringLookup.Get(-85504030), /*-85504014*/ StringLookup.Get(-85504014), /*-85504061*/ StringLookup.Get(-85504061),
        /*-85504046*/ StringLookup.Get(-85504046), /*-85504093*/ StringLookup.Get(-85504093), /*-85504079*/ StringLookup.Get(-85504079), /*-85504127*/ StringLookup.Get(-85504127), /*-85504108*/ StringLookup.Get(-85504108),
        /*-85504925*/ StringLookup.Get(-85504925), /*-85504906*/ StringLookup.Get(-85504906), /*-85504954*/ StringLookup.Get(-85504954), /*-85504943*/ StringLookup.Get(-85504943), /*-85504985*/ StringLookup.Get(-85504985),
        /*-85504971*/ StringLookup.Get(-85504971), /*-85505013*/ StringLookup.Get(-85505013), /*-85504998*/ StringLookup.Get(-85504998), /*-85504795*/ StringLookup.Get(-85504795), /*-85504777*/ StringLookup.Get(-85504777),
        /*-85504831*/ StringLookup.Get(-85504831), /*-85504810*/ StringLookup.Get(-85504810), /*-85504862*/ StringLookup.Get(-85504862), /*-85504845*/ StringLookup.Get(-85504845), /*-85504894*/ StringLookup.Get(-85504894),
        /*-85504880*/ StringLookup.Get(-85504880), /*-85504644*/ StringLookup.Get(-85504644), /*-85504650*/ StringLookup.Get(-85504650), /*-85504696*/ StringLookup.Get(-85504696), /*-85504676*/ StringLookup.Get(-85504676),
        /*-85504685*/ StringLookup.Get(-85504685), /*-85504729*/ StringLookup.Get(-85504729), /*-85504712*/ StringLookup.Get(-85504712), /*-85504754*/ StringLookup.Get(-85504754), /*-85504741*/ StringLookup.Get(-85504741),
        /*-85504540*/ StringLookup.Get(-85504540), /*-85504527*/ StringLookup.Get(-85504527), /*-85504574*/ StringLookup.Get(-85504574), /*-85504598*/ StringLookup.Get(-85504598), /*-85504585*/ StringLookup.Get(-85504585),
        /*-85504630*/ StringLookup.Get(-85504630), /*-85504618*/ StringLookup.Get(-85504618), /*-85505430*/ StringLookup.Get(-85505430), /*-85505409*/ StringLookup.Get(-85505409), /*-85505460*/ StringLookup.Get(-85505460),
        /*-85505451*/ StringLookup.Get(-85505451), /*-85505500*/ StringLookup.Get(-85505500), /*-85505479*/ StringLookup.Get(-85505479), /*-85505521*/ StringLookup.Get(-85505521), /*-85505508*/ StringLookup.Get(-85505508),
        /*-85505299*/ StringLookup.Get(-85505299), /*-85505310*/ StringLookup.Get(-85505310), /*-85505292*/ StringLookup.Get(-85505292), /*-85505336*/ StringLookup.Get(-85505336), /*-85505314*/ StringLookup.Get(-85505314),
        /*-85505325*/ StringLookup.Get(-85505325), /*-85505366*/ StringLookup.Get(-85505366), /*-85505355*/ StringLookup.Get(-85505355), /*-85505393*/ StringLookup.Get(-85505393), /*-85505379*/ StringLookup.Get(-85505379),
        /*-85505389*/ StringLookup.Get(-85505389), /*-85505183*/ StringLookup.Get(-85505183), /*-85505168*/ StringLookup.Get(-85505168), /*-85505215*/ StringLookup.Get(-85505215), /*-85505193*/ StringLookup.Get(-85505193),
        /*-85505238*/ StringLookup.Get(-85505238), /*-85505217*/ StringLookup.Get(-85505217), /*-85505229*/ StringLookup.Get(-85505229), /*-85505273*/ StringLookup.Get(-85505273), /*-85505256*/ StringLookup.Get(-85505256),
        /*-85505047*/ StringLookup.Get(-85505047), /*-85505032*/ StringLookup.Get(-85505032), /*-85505074*/ StringLookup.Get(-85505074), /*-85505063*/ StringLookup.Get(-85505063), /*-85505115*/ StringLookup.Get(-85505115),
        /*-85505097*/ StringLookup.Get(-85505097), /*-85505146*/ StringLookup.Get(-85505146), /*-85505135*/ StringLookup.Get(-85505135), /*-85505952*/ StringLookup.Get(-85505952), /*-85505931*/ StringLookup.Get(-85505931),
        /*-85505974*/ StringLookup.Get(-85505974), /*-85505964*/ StringLookup.Get(-85505964), /*-85506005*/ StringLookup.Get(-85506005), /*-85505986*/ StringLookup.Get(-85505986), /*-85505997*/ StringLookup.Get(-85505997),
        /*-85506041*/ StringLookup.Get(-85506041), /*-85506024*/ StringLookup.Get(-85506024), /*-85505810*/ StringLookup.Get(-85505810), /*-85505821*/ StringLookup.Get(-85505821), /*-85505804*/ StringLookup.Get(-85505804),
        /*-85505842*/ StringLookup.Get(-85505842), /*-85505825*/ StringLookup.Get(-85505825), /*-85505838*/ StringLookup.Get(-85505838), /*-85505887*/ StringLookup.Get(-85505887), /*-85505871*/ StringLookup.Get(-85505871),
        /*-85505916*/ StringLookup.Get(-85505916), /*-85505896*/ StringLookup.Get(-85505896), /*-85505681*/ StringLookup.Get(-85505681), /*-85505665*/ StringLookup.Get(-85505665), /*-85505680*/ StringLookup.Get(-85505680),
        /*-85505722*/ StringLookup.Get(-85505722), /*-85505707*/ StringLookup.Get(-85505707), /*-85505746*/ StringLookup.Get(-85505746), /*-85505760*/ StringLookup.Get(-85505760), /*-85505743*/ StringLookup.Get(-85505743),
        /*-85505785*/ StringLookup.Get(-85505785), /*-85505765*/ StringLookup.Get(-85505765), /*-85505553*/ StringLookup.Get(-85505553), /*-85505568*/ StringLookup.Get(-85505568), /*-85505546*/ StringLookup.Get(-85505546),
        /*-85505594*/ StringLookup.Get(-85505594), /*-85505581*/ StringLookup.Get(-85505581), /*-85505602*/ StringLookup.Get(-85505602), /*-85505658*/ StringLookup.Get(-85505658), /*-85505645*/ StringLookup.Get(-85505645),
        /*-85506462*/ StringLookup.Get(-85506462), /*-85506442*/ StringLookup.Get(-85506442), /*-85506486*/ StringLookup.Get(-85506486), /*-85506466*/ StringLookup.Get(-85506466), /*-85506515*/ StringLookup.Get(-85506515),
        /*-85506521*/ StringLookup.Get(-85506521), /*-85506507*/ StringLookup.Get(-85506507), /*-85506559*/ StringLookup.Get(-85506559), /*-85506537*/ StringLookup.Get(-85506537), /*-85506325*/ StringLookup.Get(-85506325),
        /*-85506308*/ StringLookup.Get(-85506308), /*-85506355*/ StringLookup.Get(-85506355), /*-85506343*/ StringLookup.Get(-85506343), /*-85506350*/ StringLookup.Get(-85506350), /*-85506393*/ StringLookup.Get(-85506393),
        /*-85506427*/ StringLookup.Get(-85506427), /*-85506197*/ StringLookup.Get(-85506197), /*-85506184*/ StringLookup.Get(-85506184), /*-85506226*/ StringLookup.Get(-85506226), /*-85506240*/ StringLookup.Get(-85506240),
        /*-85506222*/ StringLookup.Get(-85506222), /*-85506272*/ StringLookup.Get(-85506272), /*-85506249*/ StringLookup.Get(-85506249), /*-85506290*/ StringLookup.Get(-85506290), /*-85506301*/ StringLookup.Get(-85506301),
        /*-85506281*/ StringLookup.Get(-85506281), /*-85506069*/ StringLookup.Get(-85506069), /*-85506056*/ StringLookup.Get(-85506056), /*-85506097*/ StringLookup.Get(-85506097), /*-85506084*/ StringLookup.Get(-85506084),
        /*-85506095*/ StringLookup.Get(-85506095), /*-85506137*/ StringLookup.Get(-85506137), /*-85506121*/ StringLookup.Get(-85506121), /*-85506168*/ StringLookup.Get(-85506168), /*-85506149*/ StringLookup.Get(-85506149),
        /*-85506966*/ StringLookup.Get(-85506966), /*-85506949*/ StringLookup.Get(-85506949), /*-85507007*/ StringLookup.Get(-85507007), /*-85506989*/ StringLookup.Get(-85506989), /*-85507030*/ StringLookup.Get(-85507030),
        /*-85507015*/ StringLookup.Get(-85507015), /*-85507063*/ StringLookup.Get(-85507063), /*-85507072*/ StringLookup.Get(-85507072), /*-85507050*/ StringLookup.Get(-85507050), /*-85506838*/ StringLookup.Get(-85506838),
        /*-85506822*/ StringLookup.Get(-85506822), /*-85506874*/ StringLookup.Get(-85506874), /*-85506858*/ StringLookup.Get(-85506858), /*-85506911*/ StringLookup.Get(-85506911), /*-85506895*/ StringLookup.Get(-85506895),
        /*-85506939*/ StringLookup.Get(-85506939), /*-85506919*/ StringLookup.Get(-85506919), /*-85506707*/ StringLookup.Get(-85506707), /*-85506689*/ StringLookup.Get(-85506689), /*-85506702*/ StringLookup.Get(-85506702),
        /*-85506748*/ StringLookup.Get(-85506748), /*-85506726*/ StringLookup.Get(-85506726), /*-85506774*/ StringLookup.Get(-85506774), /*-85506757*/ StringLookup.Get(-85506757), /*-85506804*/ StringLookup.Get(-85506804),
        /*-85506809*/ StringLookup.Get(-85506809), /*-85506793*/ StringLookup.Get(-85506793), /*-85506564*/ StringLookup.Get(-85506564), /*-85506573*/ StringLookup.Get(-85506573), /*-85506618*/ StringLookup.Get(-85506618),
        /*-85506602*/ StringLookup.Get(-85506602), /*-85506650*/ StringLookup.Get(-85506650), /*-85506636*/ StringLookup.Get(-85506636), /*-85506679*/ StringLookup.Get(-85506679), /*-85506685*/ StringLookup.Get(-85506685),
        /*-85506668*/ StringLookup.Get(-85506668), /*-85507483*/ StringLookup.Get(-85507483), /*-85507463*/ StringLookup.Get(-85507463), /*-85507470*/ StringLookup.Get(-85507470), /*-85507520*/ StringLookup.Get(-85507520),
        /*-85507498*/ StringLookup.Get(-85507498), /*-85507541*/ StringLookup.Get(-85507541), /*-85507523*/ StringLookup.Get(-85507523), /*-85507530*/ StringLookup.Get(-85507530), /*-85507574*/ StringLookup.Get(-85507574),
        /*-85507553*/ StringLookup.Get(-85507553), /*-85507565*/ StringLookup.Get(-85507565), /*-85507354*/ StringLookup.Get(-85507354), /*-85507333*/ StringLookup.Get(-85507333), /*-85507377*/ StringLookup.Get(-85507377),
        /*-85507361*/ StringLookup.Get(-85507361), /*-85507414*/ StringLookup.Get(-85507414), /*-85507400*/ StringLookup.Get(-85507400), /*-85507406*/ StringLookup.Get(-85507406), /*-85507450*/ StringLookup.Get(-85507450),
        /*-85507430*/ StringLookup.Get(-85507430), /*-85507218*/ StringLookup.Get(-85507218), /*-85507232*/ StringLookup.Get(-85507232), /*-85507212*/ StringLookup.Get(-85507212), /*-85507250*/ StringLookup.Get(-85507250),
        /*-85507264*/ StringLookup.Get(-85507264), /*-85507241*/ StringLookup.Get(-85507241), /*-85507290*/ StringLookup.Get(-85507290), /*-85507273*/ StringLookup.Get(-85507273), /*-85507318*/ StringLookup.Get(-85507318),
        /*-85507303*/ StringLookup.Get(-85507303), /*-85507091*/ StringLookup.Get(-85507091), /*-85507103*/ StringLookup.Get(-85507103), /*-85507082*/ StringLookup.Get(-85507082), /*-85507132*/ StringLookup.Get(-85507132),
        /*-85507112*/ StringLookup.Get(-85507112), /*-85507156*/ StringLookup.Get(-85507156), /*-85507162*/ StringLookup.Get(-85507162), /*-85507142*/ StringLookup.Get(-85507142), /*-85507185*/ StringLookup.Get(-85507185),
        /*-85507194*/ StringLookup.Get(-85507194), /*-85507180*/ StringLookup.Get(-85507180), /*-85507999*/ StringLookup.Get(-85507999), /*-85507974*/ StringLookup.Get(-85507974), /*-85477622*/ StringLookup.Get(-85477622),
        /*-85508020*/ StringLookup.Get(-85508020), /*-85508029*/ StringLookup.Get(-85508029), /*-85508015*/ StringLookup.Get(-85508015), /*-85508060*/ StringLookup.Get(-85508060), /*-85508044*/ StringLookup.Get(-85508044),
        /*-85508090*/ StringLookup.Get(-85508090), /*-85507859*/ StringLookup.Get(-85507859), /*-85507842*/ StringLookup.Get(-85507842), /*-85507855*/ StringLookup.Get(-85507855), /*-85507893*/ StringLookup.Get(-85507893),
        /*-85507879*/ StringLookup.Get(-85507879), /*-85507885*/ StringLookup.Get(-85507885), /*-85507926*/ StringLookup.Get(-85507926), /*-85507905*/ StringLookup.Get(-85507905), /*-85507920*/ StringLookup.Get(-85507920),
        /*-85507963*/ StringLookup.Get(-85507963), /*-85507952*/ StringLookup.Get(-85507952), /*-85507744*/ StringLookup.Get(-85507744), /*-85507725*/ StringLookup.Get(-85507725), /*-85507775*/ StringLookup.Get(-85507775),
        /*-85507759*/ StringLookup.Get(-85507759), /*-85507804*/ StringLookup.Get(-85507804), /*-85507777*/ StringLookup.Get(-85507777), /*-85507789*/ StringLookup.Get(-85507789), /*-85507838*/ StringLookup.Get(-85507838),
        /*-85507820*/ StringLookup.Get(-85507820), /*-85507608*/ StringLookup.Get(-85507608), /*-85507585*/ StringLookup.Get(-85507585), /*-85507600*/ StringLookup.Get(-85507600), /*-85507647*/ StringLookup.Get(-85507647),
        /*-85507621*/ StringLookup.Get(-85507621), /*-85507669*/ StringLookup.Get(-85507669), /*-85507654*/ StringLookup.Get(-85507654), /*-85507702*/ StringLookup.Get(-85507702), /*-85507688*/ StringLookup.Get(-85507688),
        /*-85508497*/ StringLookup.Get(-85508497), /*-85508512*/ StringLookup.Get(-85508512), /*-85508495*/ StringLookup.Get(-85508495), /*-85508537*/ StringLookup.Get(-85508537), /*-85508520*/ StringLookup.Get(-85508520),
        /*-85508568*/ StringLookup.Get(-85508568), /*-85508550*/ StringLookup.Get(-85508550), /*-85508595*/ StringLookup.Get(-85508595), /*-85508602*/ StringLookup.Get(-85508602), /*-85508581*/ StringLookup.Get(-85508581),
        /*-85508376*/ StringLookup.Get(-85508376), /*-85508354*/ StringLookup.Get(-85508354), /*-85508366*/ StringLookup.Get(-85508366), /*-85508414*/ StringLookup.Get(-85508414), /*-85508399*/ StringLookup.Get(-85508399),
        /*-85508442*/ StringLookup.Get(-85508442), /*-85508428*/ StringLookup.Get(-85508428), /*-85508475*/ StringLookup.Get(-85508475), /*-85508453*/ StringLookup.Get(-85508453), /*-85508241*/ StringLookup.Get(-85508241),
        /*-85508253*/ StringLookup.Get(-85508253), /*-85508238*/ StringLookup.Get(-85508238), /*-85508281*/ StringLookup.Get(-85508281), /*-85508265*/ StringLookup.Get(-85508265), /*-85508319*/ StringLookup.Get(-85508319),
        /*-85508300*/ StringLookup.Get(-85508300), /*-85508348*/ StringLookup.Get(-85508348), /*-85508326*/ StringLookup.Get(-85508326), /*-85508118*/ StringLookup.Get(-85508118), /*-85508097*/ StringLookup.Get(-85508097),
        /*-85508112*/ StringLookup.Get(-85508112), /*-85508156*/ StringLookup.Get(-85508156), /*-85508139*/ StringLookup.Get(-85508139), /*-85508178*/ StringLookup.Get(-85508178), /*-85508168*/ StringLookup.Get(-85508168),
        /*-85508216*/ StringLookup.Get(-85508216), /*-85508222*/ StringLookup.Get(-85508222), /*-85509011*/ StringLookup.Get(-85509011), /*-85508993*/ StringLookup.Get(-85508993), /*-85509044*/ StringLookup.Get(-85509044),
        /*-85509025*/ StringLookup.Get(-85509025), /*-85509075*/ StringLookup.Get(-85509075), /*-85509059*/ StringLookup.Get(-85509059), /*-85509105*/ StringLookup.Get(-85509105), /*-85509091*/ StringLookup.Get(-85509091),
        /*-85509102*/ StringLookup.Get(-85509102), /*-85508895*/ StringLookup.Get(-85508895), /*-85508876*/ StringLookup.Get(-85508876), /*-85508918*/ StringLookup.Get(-85508918), /*-85508904*/ StringLookup.Get(-85508904),
        /*-85508945*/ StringLookup.Get(-85508945), /*-85508957*/ StringLookup.Get(-85508957), /*-85508940*/ StringLookup.Get(-85508940), /*-85508987*/ StringLookup.Get(-85508987), /*-85508968*/ StringLookup.Get(-85508968),
        /*-85508756*/ StringLookup.Get(-85508756), /*-85508766*/ StringLookup.Get(-85508766), /*-85508748*/ StringLookup.Get(-85508748), /*-85508795*/ StringLookup.Get(-85508795), /*-85508780*/ StringLookup.Get(-85508780),
        /*-85508823*/ StringLookup.Get(-85508823), /*-85508803*/ StringLookup.Get(-85508803), /*-85508810*/ StringLookup.Get(-85508810), /*-85508853*/ StringLookup.Get(-85508853), /*-85508837*/ StringLookup.Get(-85508837),
        /*-85508626*/ StringLookup.Get(-85508626), /*-85508638*/ StringLookup.Get(-85508638), /*-85508623*/ StringLookup.Get(-85508623), /*-85508668*/ StringLookup.Get(-85508668), /*-85508645*/ StringLookup.Get(-85508645),
        /*-85508695*/ StringLookup.Get(-85508695), /*-85508676*/ StringLookup.Get(-85508676), /*-85508723*/ StringLookup.Get(-85508723), /*-85508706*/ StringLookup.Get(-85508706), /*-85509524*/ StringLookup.Get(-85509524),
        /*-85509511*/ StringLookup.Get(-85509511), /*-85509517*/ StringLookup.Get(-85509517), /*-85509564*/ StringLookup.Get(-85509564), /*-85509542*/ StringLookup.Get(-85509542), /*-85509589*/ StringLookup.Get(-85509589),
        /*-85509572*/ StringLookup.Get(-85509572), /*-85509578*/ StringLookup.Get(-85509578), /*-85509621*/ StringLookup.Get(-85509621), /*-85509608*/ StringLookup.Get(-85509608), /*-85509395*/ StringLookup.Get(-85509395),
        /*-85509405*/ StringLookup.Get(-85509405), /*-85509385*/ StringLookup.Get(-85509385), /*-85509436*/ StringLookup.Get(-85509436), /*-85475382*/ StringLookup.Get(-85475382), /*-85509423*/ StringLookup.Get(-85509423),
        /*-85509467*/ StringLookup.Get(-85509467), /*-85509445*/ StringLookup.Get(-85509445), /*-85509496*/ StringLookup.Get(-85509496), /*-85509483*/ StringLookup.Get(-85509483), /*-85509270*/ StringLookup.Get(-85509270),
        /*-85509259*/ StringLookup.Get(-85509259), /*-85509298*/ StringLookup.Get(-85509298), /*-85509283*/ StringLookup.Get(-85509283), /*-85509295*/ StringLookup.Get(-85509295), /*-85509339*/ StringLookup.Get(-85509339),
        /*-85509323*/ StringLookup.Get(-85509323), /*-85509368*/ StringLookup.Get(-85509368), /*-85509349*/ StringLookup.Get(-85509349), /*-85509142*/ StringLookup.Get(-85509142), /*-85509122*/ StringLookup.Get(-85509122),
        /*-85509171*/ StringLookup.Get(-85509171), /*-85509177*/ StringLookup.Get(-85509177), /*-85509161*/ StringLookup.Get(-85509161), /*-85509205*/ StringLookup.Get(-85509205), /*-85509189*/ StringLookup.Get(-85509189),
        /*-85509235*/ StringLookup.Get(-85509235), /*-85509246*/ StringLookup.Get(-85509246), /*-85510035*/ StringLookup.Get(-85510035), /*-85510019*/ StringLookup.Get(-85510019), /*-85510065*/ StringLookup.Get(-85510065),
        /*-85510051*/ StringLookup.Get(-85510051), /*-85503092*/ StringLookup.Get(-85503092), /*-85510097*/ StringLookup.Get(-85510097), /*-85510111*/ StringLookup.Get(-85510111), /*-85510086*/ StringLookup.Get(-85510086),
        /*-85510129*/ StringLookup.Get(-85510129), /*-85510113*/ StringLookup.Get(-85510113), /*-85509905*/ StringLookup.Get(-85509905), /*-85509891*/ StringLookup.Get(-85509891), /*-85509902*/ StringLookup.Get(-85509902),
        /*-85509950*/ StringLookup.Get(-85509950), /*-85509929*/ StringLookup.Get(-85509929), /*-85509976*/ StringLookup.Get(-85509976), /*-85509955*/ StringLookup.Get(-85509955), /*-85510003*/ StringLookup.Get(-85510003),
        /*-85509991*/ StringLookup.Get(-85509991), /*-85509785*/ StringLookup.Get(-85509785), /*-85509762*/ StringLookup.Get(-85509762), /*-85509776*/ StringLookup.Get(-85509776), /*-85509823*/ StringLookup.Get(-85509823),
        /*-85509798*/ StringLookup.Get(-85509798), /*-85509852*/ StringLookup.Get(-85509852), /*-85509836*/ StringLookup.Get(-85509836), /*-85509882*/ StringLookup.Get(-85509882), /*-85509862*/ StringLookup.Get(-85509862),
        /*-85509656*/ StringLookup.Get(-85509656), /*-85509635*/ StringLookup.Get(-85509635), /*-85509642*/ StringLookup.Get(-85509642), /*-85509689*/ StringLookup.Get(-85509689), /*-85509675*/ StringLookup.Get(-85509675),
        /*-85509722*/ StringLookup.Get(-85509722), /*-85509712*/ StringLookup.Get(-85509712), /*-85509756*/ StringLookup.Get(-85509756), /*-85509734*/ StringLookup.Get(-85509734), /*-85510546*/ StringLookup.Get(-85510546),
        /*-85510531*/ StringLookup.Get(-85510531), /*-85510541*/ StringLookup.Get(-85510541), /*-85510586*/ StringLookup.Get(-85510586), /*-85510571*/ StringLookup.Get(-85510571), /*-85510620*/ StringLookup.Get(-85510620),
        /*-85510600*/ StringLookup.Get(-85510600), /*-85510644*/ StringLookup.Get(-85510644), /*-85510650*/ StringLookup.Get(-85510650), /*-85510629*/ StringLookup.Get(-85510629), /*-85510423*/ StringLookup.Get(-85510423),
        /*-85510407*/ StringLookup.Get(-85510407), /*-85510451*/ StringLookup.Get(-85510451), /*-85510463*/ StringLookup.Get(-85510463), /*-85510444*/ StringLookup.Get(-85510444), /*-85510482*/ StringLookup.Get(-85510482),
        /*-85510468*/ StringLookup.Get(-85510468), /*-85510515*/ StringLookup.Get(-85510515), /*-85510522*/ StringLookup.Get(-85510522), /*-85503085*/ StringLookup.Get(-85503085), /*-85510508*/ StringLookup.Get(-85510508),
        /*-85510294*/ StringLookup.Get(-85510294), /*-85510273*/ StringLookup.Get(-85510273), /*-85510324*/ StringLookup.Get(-85510324), /*-85510336*/ StringLookup.Get(-85510336), /*-85510316*/ StringLookup.Get(-85510316),
        /*-85510359*/ StringLookup.Get(-85510359), /*-85510337*/ StringLookup.Get(-85510337), /*-85510352*/ StringLookup.Get(-85510352), /*-85510396*/ StringLookup.Get(-85510396), /*-85510380*/ StringLookup.Get(-85510380),
        /*-85510167*/ StringLookup.Get(-85510167)
    };
}

/// <summary>
/// A TextValueBase whose text is set once at construction from a single looked-up string; it adds
/// no members of its own.
/// </summary>
internal sealed class DefaultComponent : TextValueBase
{
    public DefaultComponent()
    {
        // The lookup runs on every construction, so each new instance calls StringLookup.Get again
        // rather than reusing one cached value.
        this.SetText(/*-85493016*/ StringLookup.Get(-85493016));
    }
}

/// <summary>
/// On a class, sequential layout keeps instance fields in declaration order in memory, which only
/// matters if instances are marshaled to unmanaged code; the type itself declares only the one bool
/// field.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal abstract class DisposableBase : IDisposable
{
    /// <summary>
    /// Only Dispose sets this, and only after DisposeResources(true) returns; the finalizer never
    /// sets it, and nothing resets it to false.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Derived classes put all cleanup here. Dispose calls it with true, and the finalizer calls it
    /// with false. When the argument is false it runs on the finalizer thread, so by the usual
    /// dispose pattern it should touch only unmanaged state, because other managed objects may
    /// already have been finalized.
    /// </summary>
    protected abstract void DisposeResources(bool disposing);
    /// <summary>Default ctor</summary>
    protected DisposableBase()
    {
    }

    /// <summary>Dtor</summary>
    ~DisposableBase()
    {
        // This runs only when Dispose never completed, because a Dispose that completes calls
        // GC.SuppressFinalize and takes this object off the finalization queue.
        DisposeResources(false);
    }

    /// <summary>
    /// Not virtual, so every subclass gets the same run-once behaviour and changes cleanup only
    /// through DisposeResources.
    /// </summary>
    public void Dispose()
    {
        // The flag makes a second or later call do nothing, so DisposeResources(true) runs at most
        // once when it completes normally.
        if (!disposed)
        {
            // If this throws, the next two lines are skipped: the flag stays false and the
            // finalizer stays registered. A later Dispose call will then run
            // DisposeResources(true) again, or the finalizer will run it with false.
            DisposeResources(true);
            disposed = true;
            // This is called after cleanup succeeds, so the finalizer does not run
            // DisposeResources(false) a second time for an object that is already cleaned up.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>Throws if the object has already been disposed.</summary>
    protected void ThrowIfDisposed()
    {
        // GetType() returns the runtime type, so the exception names the most-derived class; a
        // subclass named ExampleHandle in the global namespace reports "ExampleHandle", not
        // DisposableBase.
        this.ThrowIfDisposed(GetType().FullName);
    }

    /// <summary>Overload taking a custom class name.</summary>
    protected void ThrowIfDisposed(string objectName)
    {
        // Only the flag is checked, so after a Dispose call that threw, this still lets callers
        // through.
        if (disposed)
            throw new ObjectDisposedException(objectName);

    }
}

/// <summary>
/// Wizard form that sets up its own data object and page list in the constructor. Dispose and
/// InitializeComponent follow the usual designer layout, and SetupPages does the setup work.
/// </summary>
internal sealed class SchemaForm : WizardForm
{
    #region Designer

    /// <summary>
    /// The InitializeComponent shown never assigns this, so it stays null, and the null check in
    /// Dispose is what keeps disposal from throwing while it is unset.
    /// </summary>
    private global::System.ComponentModel.IContainer components;
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) 
    {
        // Managed components are disposed only when disposing is true, meaning an explicit
        // Dispose. On the finalizer path they may already have been collected, so they are not
        // touched.
        if (disposing && components != null) 
        {
            components.Dispose();
        }
        // This call sits outside the if, so WizardForm and Form cleanup runs even when components
        // is null or disposing is false.
        base.Dispose( disposing);
    }
    
    /// <summary>
    /// SuspendLayout and ResumeLayout(false) group the property changes so no layout pass runs
    /// midway, and false skips the immediate layout on resume. AutoScaleMode.Font with a 6x13 base
    /// means Windows Forms scales by the ratio of the current font size to that base: a font
    /// measuring 12x26 doubles the 500x340 client area to 1000x680. Name and Text both come from
    /// looked-up strings.
    /// </summary>
    private void InitializeComponent() {
		this.SuspendLayout();
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(500, 340);
		this.Name = /*-85518753*/ StringLookup.Get(-85518753);
		this.Text = /*-85518816*/ StringLookup.Get(-85518816);
		this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Default ctor for Designer
    /// </summary>
    public SchemaForm() 
    {
        // InitializeComponent runs first, so any property FormStyler.Apply sets is not overwritten
        // by the designer values. Both run before SetupPages, so pages are added to a form that is
        // already set up.
        InitializeComponent();
        FormStyler.Apply(this);
        // This constructor exists for the designer. The cast only names the argument's type for
        // the null, so the settings object receives SetSchema(null) and the form can be created
        // without a schema.
        SetupPages((DataSchema)null);
    }

    /// <summary>
    /// Ctor
    /// </summary>
    public SchemaForm(DataSchema schema) 
    {
        // Same steps as the parameterless constructor. The schema is not checked, so a null
        // argument ends up exactly like the designer case.
        InitializeComponent();
        FormStyler.Apply(this);
        SetupPages(schema);
    }

    /// <summary>
    /// Every call creates a new SqlConnectionSettings and adds three new pages. Each constructor
    /// calls it once; a second call would replace the data object and add the pages to the
    /// collection again.
    /// </summary>
    private void SetupPages(Belverel.DataSync.DataSchema schema) 
	{
		// SetData must come before the GetData call on the next line. That line's cast assumes
		// GetData returns the object stored here, and it throws InvalidCastException if GetData
		// returns an object of another type.
		base.SetData(new SqlConnectionSettings());
		((SqlConnectionSettings)this.GetData()).SetSchema(schema);
		// Pages go into the collection in the order of these three Add calls, so reordering the
		// calls changes which page sits at each index. Each form gets its own new page instances.
		base.GetPages().Add(new FormBase());
		base.GetPages().Add(new SqlConnectionDialog());
		base.GetPages().Add(new DatabaseSelectionPage());
	}
}
