using System.Globalization;
using EvroFen.Domain.Keyboard;
namespace EvroFen.Domain.Detection;

/// <summary>
/// Модель языка текста. Она объединяет три свойства. Ни одно из них в отдельности
/// не даёт однозначного ответа на вопрос «на каком языке это написано»:
/// <list type="bullet">
/// <item><description>частоты слов в корпусе — для «английской» <c>ghbdsn</c>;</description></item>
/// <item><description>модель последовательностей букв — для слов, которых нет в словаре
///   (см. <see cref="Score"/>);</description></item>
/// <item><description>набор букв — для знаков вроде кавычек, которые в английском выглядят
///   как вполне обычные символы.</description></item>
/// </list>
/// </summary>
public sealed class LanguageModel
{
    /// <summary>Предел длины слова, для которого ещё делается поиск соседей.
    /// Он взят с запасом относительно любого реального слова. При этом он достаточно
    /// мал, чтобы невнятный ввод длиной в десятки или сотни символов
    /// не перебирался.</summary>
    public const int MaxNeighborSearchLength = 64;

    public Lang Lang { get; }

    public int WordCount => _counts.Count;

    private readonly Dictionary<string, long> _counts = [];
    private readonly HashSet<string> _lookupOnly = [];
    private readonly double _total;

    private sealed record FrequentIndex(
        HashSet<string> Words,
        Dictionary<string, string[]> Deletions);
    private readonly Dictionary<double, FrequentIndex> _frequentIndexes = [];
    private readonly Dictionary<double, Task> _buildingIndexes = [];

    /// <summary>Буквы алфавита языка.</summary>
    private readonly HashSet<char> _alphabet;
    /// <summary>Алфавит в исходном порядке — в том виде, в каком он передан модели букв.</summary>
    private readonly string _alphabetText;
    private readonly ICharacterModel _letters;

    private LanguageModel(Lang lang, string alphabet,
        IEnumerable<(string Word, long Count)> words,
        CharacterModelFactory letters,
        IEnumerable<(string Word, long Count)>? lookupOnly)
    {
        Lang = lang;
        _alphabet = [.. alphabet];
        _alphabetText = alphabet;
        var kept = new List<(string Word, long Count)>();
        foreach (var (word, count) in words)
        {
            var w = Normalize(word);
            if (!IsInAlphabet(w)) continue;
            _counts[w] = _counts.GetValueOrDefault(w) + count;
            _total += count;
            kept.Add((w, count));
        }

        _letters = letters(lang, alphabet, kept);

        // Слова только для поиска получают свой счёт так же, как обычные слова,
        // но модель букв на них не обучается.
        foreach (var (word, count) in lookupOnly ?? [])
        {
            var w = Normalize(word);
            if (!IsInAlphabet(w) || _counts.ContainsKey(w)) continue;
            _counts[w] = count;
            _total += count;
            _lookupOnly.Add(w);
        }
    }

    private bool IsInAlphabet(string w) =>
        w.Length > 0 && w.All(_alphabet.Contains);

    public static string Normalize(string w) =>
        w.Trim().ToLowerInvariant()
         .Replace('ё', 'е')
         .Replace('’', '\'')
         .Replace('ʼ', '\''); // апостроф-модификатор, которым пишут по-украински

    public bool Contains(string word) => _counts.ContainsKey(Normalize(word));

    public bool IsLookupOnly(string word) => _lookupOnly.Contains(Normalize(word));

    public double Frequency(string word) =>
        _counts.TryGetValue(Normalize(word), out var c) ? c / _total : 0;

    /// <summary>Лениво строит и кеширует индекс соседей для заданной частоты.
    /// Метод не держит блокировку во время построения. Если индекс уже строится
    /// фоновым прогревом, метод ждёт его. Если другой поток достроил тот же индекс,
    /// пока мы строили, свой результат отбрасывается и берётся готовый —
    /// построения одинаковы.</summary>
    private FrequentIndex IndexFor(double minFrequency)
    {
        Task? pending;
        lock (_frequentIndexes)
        {
            if (_frequentIndexes.TryGetValue(minFrequency, out var ready)) return ready;
            _buildingIndexes.TryGetValue(minFrequency, out pending);
        }
        if (pending is not null)
        {
            pending.Wait();
            lock (_frequentIndexes) return _frequentIndexes[minFrequency];
        }

        var built = BuildIndex(minFrequency);
        lock (_frequentIndexes)
            return _frequentIndexes.TryAdd(minFrequency, built) ? built : _frequentIndexes[minFrequency];
    }

    /// <summary>
    /// Не блокирует горячий путь хука. Если индекс строится другим потоком,
    /// метод сразу возвращает null — как будто частотных соседей нет.
    /// Фоновый прогрев (<see cref="WarmUpNeighbors"/>) при этом продолжит строить индекс.
    /// </summary>
    private FrequentIndex? IndexForHook(double minFrequency)
    {
        lock (_frequentIndexes)
        {
            if (_frequentIndexes.TryGetValue(minFrequency, out var ready)) return ready;
            if (_buildingIndexes.ContainsKey(minFrequency)) return null;
        }
        return IndexFor(minFrequency);
    }

    /// <summary>Индекс удалений: словарные слова не реже заданной частоты и для каждого
    /// варианта на одну букву короче — слова, из которых он получается.</summary>
    private FrequentIndex BuildIndex(double minFrequency)
    {
        var words = _counts
            .Where(x => x.Value / _total >= minFrequency)
            .Select(x => x.Key)
            .ToHashSet();
        var deletions = new Dictionary<string, List<string>>();
        foreach (var word in words)
        {
            for (var i = 0; i < word.Length; i++)
            {
                var deleted = word.Remove(i, 1);
                if (!deletions.TryGetValue(deleted, out var list))
                    deletions[deleted] = list = [];
                // удаление одной из одинаковых соседних букв даёт тот же вариант
                if (list.Count == 0 || list[^1] != word)
                    list.Add(word);
            }
        }

        return new FrequentIndex(words, deletions.ToDictionary(x => x.Key, x => x.Value.ToArray()));
    }

    /// <summary>Строит тот же индекс, что и <see cref="IndexFor"/>, но фоновой задачей.
    /// Горячий путь хука её не ждёт. Метод вызывается при запуске приложения,
    /// чтобы первые набранные буквы не упёрлись в холодный кеш
    /// (см. <see cref="DetectionPolicy.NearWordMinFrequency"/>).</summary>
    public void WarmUpNeighbors(double minFrequency)
    {
        lock (_frequentIndexes)
        {
            if (_frequentIndexes.ContainsKey(minFrequency) || _buildingIndexes.ContainsKey(minFrequency))
                return;
            _buildingIndexes[minFrequency] = Task.Run(() =>
            {
                try
                {
                    if (FailNextIndexBuildForTests)
                    {
                        FailNextIndexBuildForTests = false;
                        throw new InvalidOperationException("A test asked the index build to fail");
                    }

                    var built = BuildIndex(minFrequency);
                    lock (_frequentIndexes) _frequentIndexes[minFrequency] = built;
                }
                catch (Exception ex)
                {
                    // Без этого исключение осталось бы незамеченным внутри Task.
                    BackgroundError?.Invoke(ex);
                    throw;
                }
                finally
                {
                    lock (_frequentIndexes) _buildingIndexes.Remove(minFrequency);
                }
            });
        }
    }

    /// <summary>Сообщает о провале построения индекса в фоновой задаче.</summary>
    public static event Action<Exception>? BackgroundError;

    /// <summary>Заставляет ближайшее фоновое построение провалиться. После срабатывания
    /// флаг сбрасывается. Только для тестов.</summary>
    internal bool FailNextIndexBuildForTests { get; set; }

    /// <summary>Ждёт, пока индекс для заданной частоты будет готов.
    /// Если индекс ещё не строится, метод строит его сам.</summary>
    public void WaitForNeighbors(double minFrequency) => IndexFor(minFrequency);

    /// <summary>
    /// Частые слова, отличающиеся от введённого одной правкой: добавлением, удалением,
    /// заменой или перестановкой соседних букв. Само введённое слово в результат не попадает.
    /// При <paramref name="keyboard"/> замена допускается только на соседнюю клавишу.
    /// </summary>
    /// <remarks>
    /// Поиск идёт через индекс удалений SymSpell. И для введённого слова, и для словарных
    /// берутся варианты на одну букву короче. Они совпадают, когда слова отличаются
    /// одной правкой. Окончательно расстояние проверяет <see cref="IsOneEdit"/>.
    /// Индекс строится лениво, один раз на каждый порог частоты.
    /// </remarks>
    public IReadOnlyList<string> FrequentNeighbors(string word, double minFrequency, bool keyboard = false) =>
        FrequentNeighbors(word, () => IndexFor(minFrequency), keyboard);

    /// <summary>
    /// Whether a word of at least <paramref name="minFrequency"/> is one edit away, as
    /// <see cref="FrequentNeighbors(string, double, bool)"/> defines it. It runs on the keyboard hook's path, so it
    /// never waits for a warm-up build: while that index is still being built, the answer is false.
    /// </summary>
    public bool HasFrequentNeighbor(string word, double minFrequency, bool keyboard) =>
        FrequentNeighbors(word, () => IndexForHook(minFrequency), keyboard).Count > 0;

    private List<string> FrequentNeighbors(string word, Func<FrequentIndex?> indexOf, bool keyboard)
    {
        var w = Normalize(word);
        var result = new List<string>();

        void Consider(string candidate)
        {
            if (result.Contains(candidate)) return;
            if (IsOneEdit(w, candidate, keyboard)) result.Add(candidate);
        }

        if (w.Length == 0 || w.Length > MaxNeighborSearchLength || !IsInAlphabet(w))
            return result;

        if (indexOf() is not { } index) return result;
        if (index.Deletions.TryGetValue(w, out var longer))
            foreach (var candidate in longer)
                Consider(candidate);
        for (var i = 0; i < w.Length; i++)
        {
            var shorter = w.Remove(i, 1);
            if (index.Words.Contains(shorter))
                Consider(shorter);
            if (index.Deletions.TryGetValue(shorter, out var sameLength))
                foreach (var candidate in sameLength)
                    Consider(candidate);
        }

        return result;
    }

    /// <summary>
    /// Отличаются ли слова ровно одной правкой: заменой одной буквы, перестановкой двух
    /// соседних, лишней или пропущенной буквой. При <paramref name="keyboard"/> заменённая
    /// буква должна быть на соседней клавише.
    /// </summary>
    private bool IsOneEdit(string typed, string word, bool keyboard)
    {
        if (typed == word) return false;

        // замена одной буквы
        if (word.Length == typed.Length)
        {
            int at = -1, differences = 0;
            for (var i = 0; i < typed.Length; i++)
            {
                if (typed[i] == word[i]) continue;
                if (differences++ == 0) at = i;
                if (differences > 2) return false;
            }
            if (differences == 1)
                return !keyboard || KeyNeighbors.Of(typed[at], Lang).Contains(word[at]);
            // или перестановка двух соседних букв
            return differences == 2 && at + 1 < typed.Length
                                    && typed[at] == word[at + 1] && typed[at + 1] == word[at];
        }

        // одна лишняя или пропущенная буква
        if (word.Length == typed.Length + 1) return WithoutOneLetter(word, typed);
        return word.Length + 1 == typed.Length && WithoutOneLetter(typed, word);
    }

    static bool WithoutOneLetter(string longer, string shorter)
    {
        int i = 0;
        while (i < shorter.Length && longer[i] == shorter[i]) i++;
        return longer.AsSpan(i + 1).SequenceEqual(shorter.AsSpan(i));
    }

    static void Check(ReadOnlySpan<char> candidate, ReadOnlySpan<char> word,
        Dictionary<string, long>.AlternateLookup<ReadOnlySpan<char>> lookup, ref long best)
    {
        if (!candidate.SequenceEqual(word) && lookup.TryGetValue(candidate, out var c) && c > best)
            best = c;
    }

    /// <summary>Логарифмическая вероятность такой последовательности букв в этом
    /// языке. Есть ли такое слово в словаре, здесь не учитывается: «pfgthbcgj» и «shalan»
    /// модель различает, а корпус про них молчит.</summary>
    public double Score(string word)
    {
        var w = Normalize(word);
        return IsInAlphabet(w) ? _letters.Score(w) : double.NegativeInfinity;
    }

    /// <param name="words">Слово и число его появлений в корпусе (см. <see cref="Parse"/>).</param>
    /// <param name="letters">Фабрика модели букв, которая обучается на словах корпуса.
    /// По умолчанию — <see cref="TrigramModel"/>.</param>
    /// <param name="lookupOnly">Слова, которые ищутся в словаре, но не обучают модель букв.</param>
    public static LanguageModel Create(Lang lang,
        IEnumerable<(string Word, long Count)> words,
        CharacterModelFactory? letters = null,
        IEnumerable<(string Word, long Count)>? lookupOnly = null) =>
        new(lang, Alphabet(lang), words,
            letters ?? TrigramModel.Create,
            lookupOnly);

    /// <summary>Буквы, из которых состоят слова языка, в нижнем регистре, вместе с апострофом
    /// там, где он входит в слова.</summary>
    public static string Alphabet(Lang lang) => lang switch
    {
        Lang.En => "abcdefghijklmnopqrstuvwxyz'",
        Lang.Ru => "абвгдежзийклмнопрстуфхцчшщъыьэюя",
        _ => "абвгґдеєжзиіїйклмнопрстуфхцчшщьюя'",
    };

    /// <summary>Читает словарь: по строке «слово [счёт]». Пустые строки и строки,
    /// начинающиеся с «#», пропускаются.</summary>
    public static IEnumerable<(string Word, long Count)> Parse(TextReader reader)
    {
        while (reader.ReadLine() is { } line)
        {
            if (line.Length == 0 || line[0] == '#') continue;
            var parts = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            // без счёта или с нечитаемым счётом слово считается встретившимся один раз
            long count = parts.Length > 1 && long.TryParse(parts[1], NumberStyles.Integer,
                CultureInfo.InvariantCulture, out var parsed) ? parsed : 1;
            yield return (parts[0], count);
        }
    }
}
