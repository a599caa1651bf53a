namespace EvroFen.Domain.Detection;

/// 行判定的口径（docs/detection.md §5.5）：内置档位 → For(sensitivity,…) → 用户覆盖
/// → 预设。Default 就是预设。
public sealed record DetectionPolicy(
    double KnownRatio,
    double MinShortFrequency,
    double CommonFrequency,
    double GoodThreshold,
    double Margin,
    int MinWordLength,
    double TrimmedKnownRatio,
    double InteriorPunctuationPenalty,
    // —— 西里尔口径（§5.4.6）：null 即不单独定值（跟随 Margin）——
    // 表单孤立与整体词频之间的差值地板
    double? CyrillicMargin = null,
    // 上下文证据的权重系数
    double CyrillicContextWeight = 1.0,
    // 表单孤立作为上下文证据计入总分时乘以的系数（§5.4.8.2）
    double CyrillicContextKnownWeight = 1.5,
    // 上下文证据的封顶值
    double CyrillicEvidenceLimit = 4.0,
    // 组内每向外一格保留的比例
    double CyrillicContextDecay = 0.8,
    // 句子边界的衰减（句子无关性）
    double CyrillicSentenceDecay = 0.25,
    // 近词校正口径
    int NearWordMinLength = 3,
    int NearWordMaxLength = 20,
    double NearWordMinFrequency = 1e-5,
    bool NearWordKeyboard = true) {

    /// 未单独定值时跟随 Margin。
    public double EffectiveCyrillicMargin => CyrillicMargin ?? Margin;

    /// 在相邻两档（较深入段、较浅段）之间按位置插值。两段之间怎么插值
    /// 见 docs/detection.md 附录 A.2、§5.5。
    public static DetectionPolicy For(Sensitivity sensitivity, bool fixShortWords, double caution = 0.0) {
        var position = Math.Clamp(Position(sensitivity) + caution, -1.0, 1.0);
        (double Margin, double Known, double Threshold, double Rarity) deep, shallow;
        double t;
        if (position <= 0) {
            deep = Levels(Sensitivity.Bold);
            shallow = Levels(Sensitivity.Normal);
            t = position + 1;
        } else {
            deep = Levels(Sensitivity.Normal);
            shallow = Levels(Sensitivity.Careful);
            t = position;
        }
        return new DetectionPolicy(
            KnownRatio: Geometric(deep.Known, shallow.Known, t),
            MinShortFrequency: 1e-5,
            CommonFrequency: 1e-4,
            GoodThreshold: Linear(deep.Threshold, shallow.Threshold, t),
            Margin: Linear(deep.Margin, shallow.Margin, t),
            MinWordLength: fixShortWords ? 2 : 3,
            // 内部标点扣分不随档位变——这一项在修复侧另有口径（C.6.1）
            TrimmedKnownRatio: Geometric(deep.Rarity, shallow.Rarity, t),
            InteriorPunctuationPenalty: 0.5,
            // 西里尔口径（§5.4.6、附录 A.5）
            CyrillicMargin: null, // 见 A.5.4b：留作 Advanced 覆盖
            // 上下文证据不随档位变（与 MinWordLength 同口径）
            CyrillicContextWeight: 1.0,
            CyrillicContextKnownWeight: 1.5, // 见 A.5.7
            CyrillicEvidenceLimit: 4.0,
            CyrillicContextDecay: 0.8, // 见 A.5.8
            CyrillicSentenceDecay: 0.25,
            NearWordMinLength: 3, // 极值压缩实测 A.5.6 把 2 拒于门外
            NearWordMaxLength: 20,
            NearWordMinFrequency: 1e-5,
            NearWordKeyboard: true);
    }

    /// 档位在 [-1, 1] 上的位置。
    static double Position(Sensitivity sensitivity) => sensitivity switch {
        Sensitivity.Careful => 1,
        Sensitivity.Bold => -1,
        _ => 0,
    };

    /// 档位原值（docs/detection.md §5.5）。
    static (double Margin, double Known, double Threshold, double Rarity) Levels(Sensitivity sensitivity) => sensitivity switch {
        Sensitivity.Careful => (1.3, 400.0, -3.6, 3.0),
        Sensitivity.Bold => (0.6, 60.0, -4.3, 1.2),
        _ => (0.9, 150.0, -4.0, 1.5),
    };

    static double Linear(double a, double b, double t) => t <= 0 ? a : t >= 1 ? b : a + (b - a) * t;

    static double Geometric(double a, double b, double t) =>
        t <= 0 ? a : t >= 1 ? b : Math.Exp(Math.Log(a) + (Math.Log(b) - Math.Log(a)) * t);

    public static DetectionPolicy Default { get; } = For(Sensitivity.Normal, true);
}
