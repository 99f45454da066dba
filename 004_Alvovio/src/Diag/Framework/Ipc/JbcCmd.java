import java.io.BufferedReader;
import java.io.InputStreamReader;
import java.io.OutputStreamWriter;
import java.io.PrintWriter;
import java.sql.Connection;
import java.sql.DriverManager;
import java.sql.ResultSet;
import java.sql.Statement;

/**
 * The Java side of Alvovio.Diag.Framework.Ipc.JbcCmd. Reads the driver class, URL, user name,
 * password and mode ("rows" or "scalar") one a line, then the SQL, from its input; writes the
 * result one row a line, values separated by tabs (the column names first in "rows" mode).
 * A failure is written to the error stream and ends the process with exit code 1.
 */
public class JbcCmd {
    public static void main(String[] args) throws Exception {
        BufferedReader in = new BufferedReader(new InputStreamReader(System.in, "UTF-8"));
        String driver = in.readLine(), url = in.readLine(), user = in.readLine(), password = in.readLine(), mode = in.readLine();
        StringBuilder sql = new StringBuilder();
        for (String line; (line = in.readLine()) != null; ) {
            sql.append(sql.length() > 0 ? "\n" : "").append(line);
        }
        PrintWriter out = new PrintWriter(new OutputStreamWriter(System.out, "UTF-8"));
        try {
            if (driver != null && !driver.isEmpty()) {
                Class.forName(driver);
            }
            try (Connection connection = DriverManager.getConnection(url, user, password);
                 Statement statement = connection.createStatement();
                 ResultSet rows = statement.executeQuery(statement(sql.toString()))) {
                int columns = rows.getMetaData().getColumnCount();
                if ("scalar".equals(mode)) {
                    out.print(rows.next() ? escape(rows.getString(1)) : "\\N");
                } else {
                    for (int i = 1; i <= columns; i++) {
                        out.print((i > 1 ? "\t" : "") + escape(rows.getMetaData().getColumnLabel(i)));
                    }
                    out.print("\n");
                    while (rows.next()) {
                        for (int i = 1; i <= columns; i++) {
                            out.print((i > 1 ? "\t" : "") + escape(rows.getString(i)));
                        }
                        out.print("\n");
                    }
                }
            }
        } catch (Exception e) {
            System.err.println(e);
            System.exit(1);
        }
        out.flush();
    }

    /** One statement as the driver takes it: the callers' SQL may end in ';', which Oracle's driver rejects. */
    static String statement(String sql) {
        String statement = sql.trim();
        while (statement.endsWith(";")) {
            statement = statement.substring(0, statement.length() - 1).trim();
        }
        return statement;
    }

    static String escape(String value) {
        if (value == null) {
            return "\\N";
        }
        return value.replace("\\", "\\\\").replace("\t", "\\t").replace("\n", "\\n").replace("\r", "\\r");
    }
}
