/// <summary>
/// Kinds of card: the common attack/defence pairs, the joker, the special and modifier cards, and NONE (no card, or a luck turn).
/// </summary>
public enum CardType
{
    NONE,
    PASE,
    INTERCEPTA,
    GAMBETA,
    BARRIDA,
    TIRO_AL_ARCO,
    ATAJADA,
    JOKER,
    SIMULATE_FOUL,
    SIGA_SIGA,
    OFF_SIDE,
    VE_ARQUERO_ADELANTADO,
    SUPER_DEFENSA,
    FOUL,
    APILADA,
    MANO,
    BOMBAZO_DE_AFUERA_DEL_AREA,
    PASE_EN_PROFUNDIDAD,
    TARJETA_ROJA,
    CANITO,
    PRESION
}
